// Stand-in for the CRM host framework (not the host itself): lookups, sort criteria and schema metadata.
using System;
using System.Collections;
using System.ComponentModel;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MetaData;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Shared.Collections;

namespace Act.Shared.Collections
{
    // Orders the records of a lookup by one field.
    public class SortCriteria
    {
        public SortCriteria(PropertyDescriptor field, ListSortDirection direction)
        {
            Field = field;
            Direction = direction;
        }

        internal readonly PropertyDescriptor Field;
        internal readonly ListSortDirection Direction;
    }
}

namespace Act.Framework.MetaData
{
    public enum DataTypeEnum { EmailAddress = 0 }

    // An entity of the database schema (not a record).
    public class Entity
    {
        internal Entity(string name) { Name = name; }

        public string Name { get; }
    }

    public class SchemaMetaDataInfo
    {
        internal readonly ActFramework Framework;

        internal SchemaMetaDataInfo(ActFramework framework) { Framework = framework; }

        // The schema entities by name ("CONTACT", ...).
        public Hashtable EntityByName => throw new NotImplementedException();
    }
}

namespace Act.Framework.Lookups
{
    // Synonyms used by different files share a value.
    public enum LogicalOperator
    {
        And = 0, flAnd = 0,
        Or = 1, flOr = 1,
        End = 2, flEnd = 2
    }

    // Four naming families for the same operators; synonyms share a value.
    public enum OperatorEnum
    {
        EqualTo = 0, IsEqual = 0, flEquals = 0,
        NotEqualTo = 1, DoesNotEqual = 1, IsNot = 1, flIsNotEqualTo = 1,
        ContainsData = 2, IsNotBlank = 2, flContainsData = 2,
        DoesNotContainData = 3, IsBlank = 3, flDoesNotContainData = 3,
        Between = 4, flIsBetween = 4,
        Contains = 5, flContains = 5,
        EndsWith = 6, flEndsWith = 6,
        StartsWith = 7, flStartsWith = 7,
        GreaterThan = 8, flIsGreaterThan = 8,
        GreaterThanOrEqualTo = 9, flIsGreaterThanOrEqualTo = 9,
        LessThan = 10, flIsLessThan = 10,
        LessThanOrEqualTo = 11, flIsLessThanOrEqualTo = 11,
        OnOrAfter = 12, flIsOnOrAfter = 12,
        OnOrBefore = 13, flIsOnOrBefore = 13,
        WithinLast = 14, WithinLastXDays = 14, flXDaysBackward = 14,
        WithinNext = 15, IsWithinNext = 15, WithinNextXDays = 15, flXDaysForward = 15,
        OlderThan = 16, Older = 16, OlderThanXDays = 16, flIsMoreThanXDaysBack = 16,
        AfterNext = 17, flIsMoreThanXDaysForward = 17,
        MonthEquals = 18, MonthEqualTo = 18, flIsMonth = 18,
        DayEquals = 19, DayEqualTo = 19, flIsDay = 19,
        YearEquals = 20, YearEqualTo = 20, flIsYear = 20
    }

    // Special criteria values; synonyms share a value.
    public enum ValueEnum
    {
        Empty = 0, Nothing = 0,
        ContainsData = 1,
        True = 2, BooleanTrue = 2, Checked = 2,
        False = 3, BooleanFalse = 3, Unchecked = 3,
        flCurrentDate = 4
    }

    public class MetaDataType
    {
        internal MetaDataType(DataTypeEnum dataTypeEnum) { DataTypeEnum = dataTypeEnum; }

        public DataTypeEnum DataTypeEnum { get; }
    }

    public class MetaTable
    {
        internal MetaTable(string name) { Name = name; }

        public string Name { get; }
    }

    public class MetaColumn
    {
        internal MetaColumn(string name, int length, MetaDataType dataType)
        {
            Name = name;
            Length = length;
            DataType = dataType;
        }

        public MetaDataType DataType { get; }
        public int Length { get; }
        public string Name { get; }
    }

    // A column that criteria can test.
    public class CriteriaColumn
    {
        internal CriteriaColumn(MetaTable table, MetaColumn column, string displayName)
        {
            Table = table;
            Column = column;
            DisplayName = displayName;
        }

        public MetaColumn Column { get; }
        public string DisplayName { get; }
        public MetaTable Table { get; }
    }

    // One condition of a lookup: join, parentheses, column, operator and value.
    public class Criteria
    {
        public Criteria(LogicalOperator logicalOperator, byte leftParens, byte rightParens, CriteriaColumn column, OperatorEnum op, object value)
        {
            LogicalOperator = logicalOperator;
            LeftParens = leftParens;
            RightParens = rightParens;
            Column = column;
            Operator = op;
            Value = value;
        }

        internal readonly byte LeftParens;
        internal readonly byte RightParens;
        internal readonly CriteriaColumn Column;
        internal readonly OperatorEnum Operator;
        internal readonly object Value;

        public LogicalOperator LogicalOperator { get; set; }
    }

    public class ContactLookup
    {
        internal readonly ActFramework Framework;
        internal readonly Criteria[] Criteria;

        internal ContactLookup(ActFramework framework, Criteria[] criteria)
        {
            Framework = framework;
            Criteria = criteria;
        }

        public ContactList GetContacts() => throw new NotImplementedException();
        public ContactList GetContacts(SortCriteria[] sort) => throw new NotImplementedException();
    }

    public class CompanyLookup
    {
        internal readonly ActFramework Framework;
        internal readonly Criteria[] Criteria;

        internal CompanyLookup(ActFramework framework, Criteria[] criteria)
        {
            Framework = framework;
            Criteria = criteria;
        }

        public CompanyList GetCompanies() => throw new NotImplementedException();
        public CompanyList GetCompanies(SortCriteria[] sort) => throw new NotImplementedException();
    }

    public class GroupLookup
    {
        internal readonly ActFramework Framework;
        internal readonly Criteria[] Criteria;

        internal GroupLookup(ActFramework framework, Criteria[] criteria)
        {
            Framework = framework;
            Criteria = criteria;
        }

        public GroupList GetGroups(SortCriteria[] sort) => throw new NotImplementedException();
    }

    public class OpportunityLookup
    {
        internal readonly ActFramework Framework;
        internal readonly Criteria[] Criteria;

        internal OpportunityLookup(ActFramework framework, Criteria[] criteria)
        {
            Framework = framework;
            Criteria = criteria;
        }

        public OpportunityList GetOpportunities(SortCriteria[] sort) => throw new NotImplementedException();
    }

    public class LookupManager
    {
        internal readonly ActFramework Framework;

        internal LookupManager(ActFramework framework) { Framework = framework; }

        public CriteriaColumn[] GetColumnsByEntity(Entity entity) => throw new NotImplementedException();
        public CriteriaColumn GetCriteriaColumn(MutableEntityFieldDescriptor field) => throw new NotImplementedException();
        public CriteriaColumn GetCriteriaColumn(string tableName, string columnName, bool byColumnName) => throw new NotImplementedException();
        public Entity[] GetEntities() => throw new NotImplementedException();
        public CompanyLookup LookupCompaniesReplace(Criteria[] criteria) => throw new NotImplementedException();
        public ContactLookup LookupContactsReplace(Criteria[] criteria, bool includePrivate, bool includeUsers) => throw new NotImplementedException();
        public GroupLookup LookupGroupsReplace(Criteria[] criteria) => throw new NotImplementedException();
        public GroupLookup LookupGroupsReplace(object value, OperatorEnum op, CriteriaColumn column) => throw new NotImplementedException();
        public OpportunityLookup LookupOpportunitiesReplace(Criteria[] criteria) => throw new NotImplementedException();
    }
}
