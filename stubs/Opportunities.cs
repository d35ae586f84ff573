// Stand-in for the CRM host framework (not the host itself): opportunities, products, processes and stages,
// and custom sub-entities.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Entities;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.Shared;
using Act.Shared.Collections;

// The tests read an opportunity's company and group links, which the library only writes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ACTFMFunctions.Tests")]

namespace Act.Framework.Opportunities
{
    public enum OpportunityStatus { Open = 0, Won = 1, Lost = 2, Inactive = 3 }

    public enum StandardOpportunityField { Details = 0, User1 = 1, User2 = 2, User3 = 3, User4 = 4, User5 = 5, User6 = 6, User7 = 7, User8 = 8 }

    public class Process
    {
        internal Process(string name) { Name = name; }

        public string Name { get; }
        public Stage[] Stages { get; internal set; }
    }

    public class Stage
    {
        internal Stage(Process process, string name)
        {
            Process = process;
            Name = name;
        }

        public string Name { get; }
        public Process Process { get; }
    }

    public class StageManagerInfo
    {
        internal readonly ActFramework Framework;

        // The database's sales processes, each with its stages in order.
        internal StageManagerInfo(ActFramework framework)
        {
            Framework = framework;
            ActiveProcesses = new[]
            {
                NewProcess("Standard Sales", "Lead", "Qualified", "Proposal", "Negotiation", "Closing"),
                NewProcess("Renewal", "Review", "Quote", "Signed"),
            };
        }

        public Process[] ActiveProcesses { get; }

        private static Process NewProcess(string name, params string[] stages)
        {
            var process = new Process(name);
            process.Stages = stages.Select(s => new Stage(process, s)).ToArray();
            return process;
        }
    }

    public class Opportunity : ManagedEntity
    {
        internal Opportunity(ActFramework framework) : base(framework, "Opportunity") { OpportunityFields = new OpportunityFieldsCollection(this); }

        public DateTime ActualCloseDate { get => Get<DateTime>("ACTUALCLOSEDATE"); set => Write("ACTUALCLOSEDATE", value); }
        public string Competitor { get => Get<string>("COMPETITOR"); set => Write("COMPETITOR", value); }
        public DateTime EstimatedCloseDate { get => Get<DateTime>("ESTIMATEDCLOSEDATE"); set => Write("ESTIMATEDCLOSEDATE", value); }
        public bool IsPrivate { get => Get<bool>("ISPRIVATE"); set => Write("ISPRIVATE", value); }
        public string Name { get => Get<string>("NAME"); set => Write("NAME", value); }
        public DateTime OpenDate { get => Get<DateTime>("OPENDATE"); set => Write("OPENDATE", value); }
        public OpportunityFieldsCollection OpportunityFields { get; }
        public int Probability { get => Get<int>("PROBABILITY"); set => Write("PROBABILITY", value); }
        public decimal ProductTotal { get => Get<decimal>("PRODUCTTOTAL"); set => Write("PRODUCTTOTAL", value); }
        public string Reason { get => Get<string>("REASON"); set => Write("REASON", value); }
        public string Source { get => Get<string>("REFERRED_BY"); set => Write("REFERRED_BY", value); }
        public Stage Stage { get => Get<Stage>("STAGE"); set => Write("STAGE", value); }
        public OpportunityStatus Status { get => Get<OpportunityStatus>("STATUS"); set => Write("STATUS", value); }
        public object User1 { get => Read("OPPORTUNITY_FIELD_1"); set => Write("OPPORTUNITY_FIELD_1", value); }
        public object User2 { get => Read("OPPORTUNITY_FIELD_2"); set => Write("OPPORTUNITY_FIELD_2", value); }
        public object User3 { get => Read("OPPORTUNITY_FIELD_3"); set => Write("OPPORTUNITY_FIELD_3", value); }
        public object User4 { get => Read("OPPORTUNITY_FIELD_4"); set => Write("OPPORTUNITY_FIELD_4", value); }
        public object User5 { get => Read("OPPORTUNITY_FIELD_5"); set => Write("OPPORTUNITY_FIELD_5", value); }
        public object User6 { get => Read("OPPORTUNITY_FIELD_6"); set => Write("OPPORTUNITY_FIELD_6", value); }
        public object User7 { get => Read("OPPORTUNITY_FIELD_7"); set => Write("OPPORTUNITY_FIELD_7", value); }
        public object User8 { get => Read("OPPORTUNITY_FIELD_8"); set => Write("OPPORTUNITY_FIELD_8", value); }

        // The records the opportunity is linked to, by ID.
        internal readonly List<Guid> ContactIDs = new List<Guid>(), CompanyIDs = new List<Guid>(), GroupIDs = new List<Guid>();

        public ContactList GetContacts() => Framework.Contacts.GetContactsByID(null, ContactIDs.ToArray());

        // The saved product lines linked to this opportunity.
        public OpportunityProductList GetProducts(SortCriteria[] sort) =>
            new OpportunityProductList(Framework.Saved<OpportunityProduct>().Where(p => p.Opportunities != null && p.Opportunities.Contains(this)));

        public void UpdateCompanies(Guid[] add, Guid[] remove) => Link(CompanyIDs, add, remove);
        public void UpdateContacts(Guid[] add, Guid[] remove) => Link(ContactIDs, add, remove);
        public void UpdateGroups(Guid[] add, Guid[] remove) => Link(GroupIDs, add, remove);

        // Adds product lines to the opportunity (saving them) and takes others off it.
        public void UpdateProducts(OpportunityProduct[] add, OpportunityProduct[] remove)
        {
            foreach (var p in add ?? new OpportunityProduct[0])
            {
                p.SetOpportunities(new OpportunityList(new[] { this }));
                p.Update();
            }
            foreach (var p in remove ?? new OpportunityProduct[0])
                p.SetOpportunities(null);
        }

        private static void Link(List<Guid> links, Guid[] add, Guid[] remove)
        {
            links.RemoveAll(id => remove != null && remove.Contains(id));
            links.AddRange((add ?? new Guid[0]).Where(id => !links.Contains(id)));
        }
    }

    // The opportunity's fields by standard field or by column name.
    public class OpportunityFieldsCollection
    {
        private readonly Opportunity opportunity;

        internal OpportunityFieldsCollection(Opportunity opportunity) { this.opportunity = opportunity; }

        public object this[StandardOpportunityField field]
        {
            set => opportunity.Write(field == StandardOpportunityField.Details ? "DETAILS" : "OPPORTUNITY_FIELD_" + (int)field, value);
        }

        public object this[string name, FieldNameType nameType]
        {
            // The name type is ignored and the name is always taken as a column name, whereas the
            // library resolves the name as the kind of name it states.
            set => opportunity.Write(name, value);
        }
    }

    public class OpportunityList : EntityList<Opportunity>
    {
        internal OpportunityList(IEnumerable<Opportunity> items) : base(items) { }
    }

    public class OpportunityManager : EntityManager
    {
        internal OpportunityManager(ActFramework framework) : base(framework, "OPPORTUNITY") { }

        // A new opportunity; Update saves it.
        public Opportunity CreateOpportunity() => new Opportunity(Framework);

        public Opportunity CreateOpportunity(string name, OpportunityStatus status, Stage stage, DateTime estimatedCloseDate, bool isPrivate) =>
            new Opportunity(Framework) { Name = name, Status = status, Stage = stage, EstimatedCloseDate = estimatedCloseDate, IsPrivate = isPrivate };

        /// <summary>
        /// The sort criteria are ignored here, whereas the library orders the returned list by
        /// them.
        /// </summary>
        public OpportunityList GetOpportunities(SortCriteria[] sort) => new OpportunityList(Framework.Saved<Opportunity>());
        public OpportunityList GetOpportunityAsOpportunityList(Opportunity opportunity) => new OpportunityList(new[] { opportunity });
        public DBFieldDescriptor[] GetOpportunityFieldDescriptors() => GetFieldDescriptors();
    }

    public class OpportunityProduct : MutableEntity
    {
        internal OpportunityList Opportunities;

        internal OpportunityProduct(ActFramework framework) : base(framework, "OpportunityProduct")
        {
            RecordManagerID = framework.CurrentUser?.ID ?? Guid.Empty;
        }

        public decimal Cost { get => Get<decimal>("COST"); set => Write("COST", value); }
        public decimal Discount { get => Get<decimal>("DISCOUNT"); set => Write("DISCOUNT", value); }
        public string ItemNumber { get => Get<string>("ITEMNUMBER"); set => Write("ITEMNUMBER", value); }
        public string Name { get => Get<string>("NAME"); set => Write("NAME", value); }
        public decimal Price { get => Get<decimal>("PRICE"); set => Write("PRICE", value); }
        public Guid ProductID { get; set; }
        public decimal Quantity { get => Get<decimal>("QUANTITY"); set => Write("QUANTITY", value); }
        public Guid RecordManagerID { get; internal set; }

        public void SetOpportunities(OpportunityList opportunities) { Opportunities = opportunities; }
    }

    public class OpportunityProductInfo
    {
        internal OpportunityProductInfo() { }
    }

    public class OpportunityProductList : EntityList<OpportunityProduct>
    {
        internal OpportunityProductList(IEnumerable<OpportunityProduct> items) : base(items) { }
    }

    // A product of the product list.
    public class Product : MutableEntity
    {
        // An entry of the database's product list, as the host hands it out.
        internal Product(ActFramework framework, string name, string itemNumber, decimal cost, decimal price) : base(framework, "Product")
        {
            Name = name;
            ItemNumber = itemNumber;
            Cost = cost;
            Price = price;
        }

        public decimal Cost { get => Get<decimal>("COST"); internal set => Write("COST", value); }
        public string ItemNumber { get => Get<string>("ITEMNUMBER"); internal set => Write("ITEMNUMBER", value); }
        public string Name { get => Get<string>("NAME"); internal set => Write("NAME", value); }
        public decimal Price { get => Get<decimal>("PRICE"); internal set => Write("PRICE", value); }
    }

    public class ProductManager : EntityManager
    {
        internal ProductManager(ActFramework framework) : base(framework, "PRODUCT")
        {
            OpportunityProductManager = new CustomSubEntityManager<OpportunityProduct>(framework, "OPPORTUNITYPRODUCT", f => new OpportunityProduct(f));
        }

        public CustomSubEntityManager<OpportunityProduct> OpportunityProductManager { get; }

        // Adds an entry to the database's product list and hands it back.
        public Product CreateProduct(string name, string itemNumber, decimal cost, decimal price)
        {
            var product = new Product(Framework, name, itemNumber, cost, price);
            product.Update();
            return product;
        }
    }
}

namespace Act.Framework.CustomEntities
{
    public class CustomSubEntity : MutableEntity
    {
        internal CustomSubEntity(ActFramework framework, string entityName) : base(framework, entityName) { }
    }

    public class CustomSubEntityManager<T> : EntityManager where T : MutableEntity
    {
        private readonly Func<ActFramework, T> create;

        internal CustomSubEntityManager(ActFramework framework, string entity, Func<ActFramework, T> create) : base(framework, entity)
        {
            this.create = create;
        }

        // A new record of the sub-entity; Update saves it.
        public T CreateCustomEntity() => create(Framework);
    }

    public class CustomEntityManager
    {
        internal readonly ActFramework Framework;

        internal CustomEntityManager(ActFramework framework) { Framework = framework; }

        // The manager of a sub-entity by name; the database has the opportunity products and one
        // custom sub-entity, Vehicle.
        public CustomSubEntityManager<T> GetSubEntityManager<T>(string name) where T : MutableEntity =>
            string.Equals(name, "OpportunityProduct", StringComparison.OrdinalIgnoreCase) && Framework.Products.OpportunityProductManager is CustomSubEntityManager<T> manager
                ? manager
                : string.Equals(name, "Vehicle", StringComparison.OrdinalIgnoreCase) && new CustomSubEntityManager<CustomSubEntity>(Framework, "Vehicle", f => new CustomSubEntity(f, "Vehicle")) is CustomSubEntityManager<T> vehicles
                    ? vehicles
                    : throw new ArgumentException("The sub-entity " + name + " was not found.");
    }
}
