// Stand-in for the CRM host framework (not the host itself): the schema of each entity as field
// descriptors, with the host's write rules (length and read-only).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace Act.Framework.Database
{
    // Numbered as the library's own FieldType; spellings used by different files share a value.
    public enum FieldDataType : byte
    {
        YesNo = 0, Boolean = 0, ACTCheckBox = 0,
        Character = 1, UnicodeVariableCharacter = 1,
        InitialCaps = 2, Lowercase = 3, Uppercase = 4, Memo = 5, Variable = 5, Url = 6,
        Number = 7, WholeNumber = 7, ACTNumber = 7,
        Currency = 8, ACTMoney = 8,
        Decimal = 9, DoubleFloat = 9, ACTDecimal = 9, ACTFloat = 9,
        Date = 10, ACTSQLDate = 10, Time = 11,
        DateTime = 12, Datetime = 12, ACTGetDate = 12, ACTGetUTCdate = 12, DateTimeString = 12,
        AnnualEvent = 13, Picture = 14, Binary = 14, Calculated = 15, Email = 16, Phone = 17,
        IndividualTime = 20, Enumerator = 21, UniqueRecordIdentifier = 22
    }

    public class LengthAttribute : Attribute
    {
        internal LengthAttribute(int length) { Length = length; }
        public int Length { get; }
    }

    public class PickListAttribute : Attribute
    {
        internal PickListAttribute(Guid id) { PickListID = id; }
        public Guid PickListID { get; }
    }

    public class DefaultValueAttribute : Attribute
    {
        internal DefaultValueAttribute(object value) { DefaultValue = value; }
        public object DefaultValue { get; }
    }

    public class DecimalPrecisionAttribute : Attribute
    {
        internal DecimalPrecisionAttribute(int left, int right) { LeftPrecision = left; RightPrecision = right; }
        public int LeftPrecision { get; }
        public int RightPrecision { get; }
    }

    public class MaskAttribute : Attribute
    {
        internal MaskAttribute(string mask) { Mask = mask; }
        public string Mask { get; }
    }
}

namespace Act.Framework.MutableEntities
{
    public class StringSizeAttribute : Attribute
    {
        internal StringSizeAttribute(int size) { Size = size; }
        public int Size { get; }
    }

    public class MutableEntityFieldDescriptor : Act.Framework.ComponentModel.DBFieldDescriptor
    {
        internal MutableEntityFieldDescriptor(string entity, string displayName, string column, FieldDataType type, int length, string alias, Attribute[] attributes)
            : base(entity, displayName, column, type, length, alias, attributes) { }

        public string Alias => AliasName;
    }
}

namespace Act.Framework.Contacts
{
    public class ContactFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal ContactFieldDescriptor(string e, string d, string c, FieldDataType t, int l, string a, Attribute[] at) : base(e, d, c, t, l, a, at) { }
    }
}

namespace Act.Framework.Companies
{
    public class CompanyFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal CompanyFieldDescriptor(string e, string d, string c, FieldDataType t, int l, string a, Attribute[] at) : base(e, d, c, t, l, a, at) { }
    }
}

namespace Act.Framework.Groups
{
    public class GroupFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal GroupFieldDescriptor(string e, string d, string c, FieldDataType t, int l, string a, Attribute[] at) : base(e, d, c, t, l, a, at) { }
    }
}

namespace Act.Framework.Notes
{
    public class NoteFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal NoteFieldDescriptor(string e, string d, string c, FieldDataType t, int l, string a, Attribute[] at) : base(e, d, c, t, l, a, at) { }
    }
}

namespace Act.Framework.Histories
{
    public class HistoryFieldDescriptor : MutableEntityFieldDescriptor
    {
        internal HistoryFieldDescriptor(string e, string d, string c, FieldDataType t, int l, string a, Attribute[] at) : base(e, d, c, t, l, a, at) { }
    }
}

namespace Act.Framework.ComponentModel
{
    // A field of an entity: reads and writes the value of a record's column.
    public class DBFieldDescriptor : PropertyDescriptor
    {
        internal DBFieldDescriptor(string entity, string displayName, string column, FieldDataType type, int length, string alias, Attribute[] attributes)
            : base(column, attributes)
        {
            Entity = entity;
            display = displayName;
            ColumnName = column;
            TableName = "TBL_" + (entity == "SECONDARY CONTACT" ? "SECONDARYCONTACT" : entity);
            ACTFieldType = type;
            Length = length;
            AliasName = alias ?? displayName;
        }

        private readonly string display;
        internal readonly string Entity;
        internal readonly string AliasName;
        internal readonly int Length;
        internal bool ReadOnly;
        internal bool Primary, Tracked, AllowEmpty;

        public FieldDataType ACTFieldType { get; }
        public string ColumnName { get; }
        public string TableName { get; }
        public override string DisplayName => display;

        public override Type ComponentType => typeof(MutableEntity);
        public override bool IsReadOnly => ReadOnly;
        public override Type PropertyType => typeof(object);
        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) => false;

        public override object GetValue(object component) => ((MutableEntity)component).Read(ColumnName);

        // The host refuses a value longer than the field and any write to a read-only field.
        public override void SetValue(object component, object value)
        {
            if (ReadOnly)
                throw new InvalidOperationException("Cannot write to " + display + ": it is a read-only field.");
            if (value is string s && Length > 0 && s.Length > Length)
                throw new ArgumentException("The value is longer than the field " + display + " allows (" + Length + ").");
            ((MutableEntity)component).Write(ColumnName, value);
        }
    }

    internal static class Schema
    {
        private static readonly Guid StatusPickList = new Guid("6b1f4e52-3c1e-4b8a-9a57-6f0e9d2c1a01");

        private static readonly Dictionary<string, object[][]> Fields = new Dictionary<string, object[][]>
        {
            ["CONTACT"] = new[]
            {
                F("Contact", "FULLNAME", FieldDataType.Character, 128),
                F("First Name", "FIRSTNAME", FieldDataType.InitialCaps, 32),
                F("Last Name", "LASTNAME", FieldDataType.InitialCaps, 32),
                F("Company", "COMPANYNAME", FieldDataType.Character, 128),
                F("Title", "JOBTITLE", FieldDataType.Character, 64),
                F("Address 1", "BUSINESS_LINE1", FieldDataType.Character, 64),
                F("Address 2", "BUSINESS_LINE2", FieldDataType.Character, 64),
                F("Address 3", "BUSINESS_LINE3", FieldDataType.Character, 64),
                F("City", "BUSINESS_CITY", FieldDataType.Character, 30),
                F("State", "BUSINESS_STATE", FieldDataType.Uppercase, 30),
                F("ZIP Code", "BUSINESS_POSTALCODE", FieldDataType.Character, 10, null, new StringSizeAttribute(10)),
                F("Country", "BUSINESS_COUNTRY", FieldDataType.Character, 64),
                F("ID/Status", "IDSTATUS", FieldDataType.Character, 32, null, new PickListAttribute(StatusPickList), new Act.Framework.Database.DefaultValueAttribute("Prospect")),
                F("Phone", "BUSINESS_PHONE", FieldDataType.Phone, 32, null, new MaskAttribute("(###) ###-####")),
                F("Mobile Phone", "MOBILE_PHONE", FieldDataType.Phone, 32),
                F("Fax", "FAX_PHONE", FieldDataType.Phone, 32),
                F("E-mail", "BUSINESS_EMAIL", FieldDataType.Email, 128),
                F("Personal E-mail", "PERSONAL_EMAIL", FieldDataType.Email, 128),
                F("Web Site", "WEBSITE", FieldDataType.Url, 128),
                F("Birth Date", "BIRTHDAY", FieldDataType.Date, 0),
                F("Last Meeting", "LASTMEETING", FieldDataType.DateTime, 0),
                F("Salary", "SALARY", FieldDataType.Currency, 0, null, new DecimalPrecisionAttribute(10, 2)),
                F("Referred By", "REFERREDBY", FieldDataType.Character, 64),
                F("Opt Out", "ISOPTOUT", FieldDataType.YesNo, 0),
                F("Notes", "NOTES", FieldDataType.Memo, 0),
                F("Create Date", "CREATEDATE", FieldDataType.DateTime, 0),
                F("Edit Date", "EDITDATE", FieldDataType.DateTime, 0),
            },
            ["SECONDARY CONTACT"] = new[]
            {
                F("Secondary Contact", "SC_NAME", FieldDataType.Character, 128),
                F("Secondary E-mail", "SC_EMAIL", FieldDataType.Email, 128),
                F("Secondary Phone", "SC_PHONE", FieldDataType.Phone, 32),
            },
            ["COMPANY"] = new[]
            {
                F("Company", "NAME", FieldDataType.Character, 128),
                F("Address 1", "BUSINESS_LINE1", FieldDataType.Character, 64),
                F("Address 2", "BUSINESS_LINE2", FieldDataType.Character, 64),
                F("Address 3", "BUSINESS_LINE3", FieldDataType.Character, 64),
                F("City", "BUSINESS_CITY", FieldDataType.Character, 30),
                F("State", "BUSINESS_STATE", FieldDataType.Uppercase, 30),
                F("ZIP Code", "BUSINESS_POSTALCODE", FieldDataType.Character, 10),
                F("Country", "BUSINESS_COUNTRY", FieldDataType.Character, 64),
                F("Phone", "BUSINESS_PHONE", FieldDataType.Phone, 32),
                F("Fax", "FAX_PHONE", FieldDataType.Phone, 32, "Fax_Phone"),
                F("Web Site", "WEBSITE", FieldDataType.Url, 128),
                F("Industry", "INDUSTRY", FieldDataType.Character, 64),
                F("Number of Employees", "NUMEMPLOYEES", FieldDataType.Number, 0),
                F("Create Date", "CREATEDATE", FieldDataType.DateTime, 0),
            },
            ["GROUP"] = new[]
            {
                F("Group Name", "NAME", FieldDataType.Character, 64),
                F("Description", "DESCRIPTION", FieldDataType.Character, 128),
                F("Region", "REGION", FieldDataType.Character, 32),
                F("Create Date", "CREATEDATE", FieldDataType.DateTime, 0),
            },
            ["OPPORTUNITY"] = new[]
            {
                F("Opportunity Name", "NAME", FieldDataType.Character, 65),
                F("Status", "STATUS", FieldDataType.Number, 0),
                F("Probability", "PROBABILITY", FieldDataType.Number, 0),
                F("Stage", "STAGE", FieldDataType.Character, 0),
                F("Open Date", "OPENDATE", FieldDataType.Date, 0),
                F("Estimated Close Date", "ESTIMATEDCLOSEDATE", FieldDataType.Date, 0),
                F("Actual Close Date", "ACTUALCLOSEDATE", FieldDataType.Date, 0),
                F("Total", "PRODUCTTOTAL", FieldDataType.Currency, 0),
                F("Private", "ISPRIVATE", FieldDataType.YesNo, 0),
                F("Reason", "REASON", FieldDataType.Character, 32),
                F("Competitor", "COMPETITOR", FieldDataType.Character, 32),
                F("Referred By", "REFERRED_BY", FieldDataType.Character, 32),
                F("Details", "DETAILS", FieldDataType.Memo, 0),
                F("User 1", "OPPORTUNITY_FIELD_1", FieldDataType.Character, 32, "OPPORTUNITY FIELD 1"),
                F("User 2", "OPPORTUNITY_FIELD_2", FieldDataType.Character, 32, "OPPORTUNITY FIELD 2"),
                F("User 3", "OPPORTUNITY_FIELD_3", FieldDataType.Character, 32, "OPPORTUNITY FIELD 3"),
                F("User 4", "OPPORTUNITY_FIELD_4", FieldDataType.Character, 32, "OPPORTUNITY FIELD 4"),
                F("User 5", "OPPORTUNITY_FIELD_5", FieldDataType.Character, 32, "OPPORTUNITY FIELD 5"),
                F("User 6", "OPPORTUNITY_FIELD_6", FieldDataType.Number, 0, "OPPORTUNITY FIELD 6"),
                F("User 7", "OPPORTUNITY_FIELD_7", FieldDataType.Date, 0, "OPPORTUNITY FIELD 7"),
                F("User 8", "OPPORTUNITY_FIELD_8", FieldDataType.YesNo, 0, "OPPORTUNITY FIELD 8"),
                F("Create Date", "CREATEDATE", FieldDataType.DateTime, 0),
            },
            ["OPPORTUNITYPRODUCT"] = new[]
            {
                F("Name", "NAME", FieldDataType.Character, 64),
                F("Item #", "ITEMNUMBER", FieldDataType.Character, 32),
                F("Quantity", "QUANTITY", FieldDataType.Decimal, 0),
                F("Price", "PRICE", FieldDataType.Currency, 0),
                F("Cost", "COST", FieldDataType.Currency, 0),
                F("Discount", "DISCOUNT", FieldDataType.Decimal, 0),
            },
            ["PRODUCT"] = new[]
            {
                F("Name", "NAME", FieldDataType.Character, 64),
                F("Item #", "ITEMNUMBER", FieldDataType.Character, 32),
                F("Price", "PRICE", FieldDataType.Currency, 0),
                F("Cost", "COST", FieldDataType.Currency, 0),
            },
            ["NOTE"] = new[]
            {
                F("Regarding", "NOTETEXT", FieldDataType.Memo, 0),
                F("Date", "NOTEDATE", FieldDataType.DateTime, 0),
                F("Private", "ISPRIVATE", FieldDataType.YesNo, 0),
            },
            ["HISTORY"] = new[]
            {
                F("Regarding", "REGARDING", FieldDataType.Character, 255),
                F("Details", "DETAILS", FieldDataType.Memo, 0),
                F("Date", "STARTDATETIME", FieldDataType.DateTime, 0),
                F("Private", "ISPRIVATE", FieldDataType.YesNo, 0),
            },
            ["ACTIVITY"] = new[]
            {
                F("Regarding", "REGARDING", FieldDataType.Character, 255),
                F("Details", "DETAILS", FieldDataType.Memo, 0),
                F("Location", "LOCATION", FieldDataType.Character, 128),
                F("Start Time", "STARTDATETIME", FieldDataType.DateTime, 0),
                F("End Time", "ENDDATETIME", FieldDataType.DateTime, 0),
            },
        };

        private static object[] F(string display, string column, FieldDataType type, int length, string alias = null, params Attribute[] extra)
        {
            var attributes = new List<Attribute>(extra);
            if (length > 0) attributes.Add(new LengthAttribute(length));
            return new object[] { display, column, type, length, alias, attributes.ToArray() };
        }

        internal static DBFieldDescriptor[] Build(string entity)
        {
            if (!Fields.TryGetValue(entity, out var rows)) return new DBFieldDescriptor[0];
            var result = new List<DBFieldDescriptor>();
            foreach (var r in rows)
            {
                string d = (string)r[0], c = (string)r[1], a = (string)r[4];
                var t = (FieldDataType)r[2];
                int l = (int)r[3];
                var at = (Attribute[])r[5];
                switch (entity)
                {
                    case "CONTACT":
                    case "SECONDARY CONTACT": result.Add(new Act.Framework.Contacts.ContactFieldDescriptor(entity, d, c, t, l, a, at)); break;
                    case "COMPANY": result.Add(new Act.Framework.Companies.CompanyFieldDescriptor(entity, d, c, t, l, a, at)); break;
                    case "GROUP": result.Add(new Act.Framework.Groups.GroupFieldDescriptor(entity, d, c, t, l, a, at)); break;
                    case "NOTE": result.Add(new Act.Framework.Notes.NoteFieldDescriptor(entity, d, c, t, l, a, at)); break;
                    case "HISTORY": result.Add(new Act.Framework.Histories.HistoryFieldDescriptor(entity, d, c, t, l, a, at)); break;
                    default: result.Add(new MutableEntityFieldDescriptor(entity, d, c, t, l, a, at)); break;
                }
            }
            if (entity == "CONTACT" || entity == "COMPANY" || entity == "OPPORTUNITY")
                foreach (var f in result)
                    f.ReadOnly = f.ColumnName == "CREATEDATE" || f.ColumnName == "EDITDATE";
            // The field settings: a record's name is required, a contact's company and business
            // address are primary (shared with the company), and its ID/Status changes make history.
            foreach (var f in result)
            {
                f.AllowEmpty = f.ColumnName != "NAME";
                f.Primary = entity == "CONTACT" && (f.ColumnName == "COMPANYNAME" || f.ColumnName.StartsWith("BUSINESS_") && f.ColumnName != "BUSINESS_EMAIL");
                f.Tracked = entity == "CONTACT" && f.ColumnName == "IDSTATUS";
            }
            return result.ToArray();
        }
    }
}
