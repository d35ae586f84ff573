// Stand-in for the CRM host framework (not the host itself): lookups, sort criteria and schema metadata.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Database;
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
    // Numbered as FieldDataType, so a column's data type is its field's type (EmailAddress = Email).
    public enum DataTypeEnum { EmailAddress = (int)FieldDataType.Email }

    // An entity of the database schema (not a record): its criteria columns are the fields of
    // the schema entities named here (the contact entity also has the secondary-contact fields).
    public class Entity
    {
        internal Entity(string name, params string[] schemas)
        {
            Name = name;
            Schemas = schemas;
        }

        internal readonly string[] Schemas;

        public string Name { get; }
    }

    public class SchemaMetaDataInfo
    {
        internal readonly ActFramework Framework;

        internal SchemaMetaDataInfo(ActFramework framework) { Framework = framework; }

        // The schema entities by name ("CONTACT", ...).
        public Hashtable EntityByName
        {
            get
            {
                var entities = new Hashtable();
                foreach (var e in Framework.Lookups.GetEntities()) entities[e.Name] = e;
                return entities;
            }
        }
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

    // A column that criteria can test: a field of the schema, whose descriptor reads the records' values.
    public class CriteriaColumn
    {
        internal CriteriaColumn(DBFieldDescriptor field)
        {
            Field = field;
            Table = new MetaTable(field.TableName);
            Column = new MetaColumn(field.ColumnName, field.Length, new MetaDataType((DataTypeEnum)field.ACTFieldType));
            DisplayName = field.DisplayName;
        }

        internal readonly DBFieldDescriptor Field;

        public MetaColumn Column { get; }
        public string DisplayName { get; }
        public MetaTable Table { get; }
    }

    // One condition of a lookup: join, parentheses, column, operator and value. The join links the
    // condition with the next one; End closes the list.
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

    // The result of a lookup: the saved records of one kind that its criteria select.
    public class RecordLookup
    {
        internal readonly ActFramework Framework;
        internal readonly Criteria[] Criteria;

        internal RecordLookup(ActFramework framework, Criteria[] criteria)
        {
            Framework = framework;
            Criteria = criteria;
        }

        internal IEnumerable<T> Run<T>(IEnumerable<T> records, SortCriteria[] sort) where T : MutableEntity => Query.Run(records, Criteria, sort);
    }

    public class ContactLookup : RecordLookup
    {
        internal readonly bool IncludeUsers;

        internal ContactLookup(ActFramework framework, Criteria[] criteria, bool includeUsers) : base(framework, criteria)
        {
            IncludeUsers = includeUsers;
        }

        public ContactList GetContacts() => GetContacts(null);

        // Contacts have no private flag in the stand-in; the users' own records are left out unless asked for.
        public ContactList GetContacts(SortCriteria[] sort) =>
            new ContactList(Run(Framework.Saved<Contact>().Where(c => IncludeUsers || Framework.Users.Users.All(u => u.MyRecord != c.ID)), sort));
    }

    public class CompanyLookup : RecordLookup
    {
        internal CompanyLookup(ActFramework framework, Criteria[] criteria) : base(framework, criteria) { }

        public CompanyList GetCompanies() => GetCompanies(null);
        public CompanyList GetCompanies(SortCriteria[] sort) => new CompanyList(Run(Framework.Saved<Company>(), sort));
    }

    public class GroupLookup : RecordLookup
    {
        internal GroupLookup(ActFramework framework, Criteria[] criteria) : base(framework, criteria) { }

        public GroupList GetGroups(SortCriteria[] sort) => new GroupList(Run(Framework.Saved<Group>(), sort));
    }

    public class OpportunityLookup : RecordLookup
    {
        internal OpportunityLookup(ActFramework framework, Criteria[] criteria) : base(framework, criteria) { }

        public OpportunityList GetOpportunities(SortCriteria[] sort) => new OpportunityList(Run(Framework.Saved<Opportunity>(), sort));
    }

    public class LookupManager
    {
        internal readonly ActFramework Framework;

        internal LookupManager(ActFramework framework) { Framework = framework; }

        // The entities that lookups search, with the schema entities their columns come from.
        public Entity[] GetEntities() => new[]
        {
            new Entity("CONTACT", "CONTACT", "SECONDARY CONTACT"),
            new Entity("COMPANY", "COMPANY"),
            new Entity("GROUP", "GROUP"),
            new Entity("OPPORTUNITY", "OPPORTUNITY")
        };

        public CriteriaColumn[] GetColumnsByEntity(Entity entity) =>
            entity.Schemas.SelectMany(s => Framework.Schema(s)).Select(f => new CriteriaColumn(f)).ToArray();

        public CriteriaColumn GetCriteriaColumn(MutableEntityFieldDescriptor field) => field == null ? null : new CriteriaColumn(field);

        // Table and column as the descriptors name them, ignoring case; null when no field matches.
        // src/ passes the flag true, or false when it tries a field name as the column: both match columns.
        public CriteriaColumn GetCriteriaColumn(string tableName, string columnName, bool byColumnName) =>
            GetEntities().SelectMany(GetColumnsByEntity).FirstOrDefault(c =>
                string.Equals(c.Table.Name, tableName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(c.Column.Name, columnName, StringComparison.OrdinalIgnoreCase));

        // A Replace lookup starts a new result set from the criteria given.
        public CompanyLookup LookupCompaniesReplace(Criteria[] criteria) => new CompanyLookup(Framework, criteria);
        public ContactLookup LookupContactsReplace(Criteria[] criteria, bool includePrivate, bool includeUsers) => new ContactLookup(Framework, criteria, includeUsers);
        public GroupLookup LookupGroupsReplace(Criteria[] criteria) => new GroupLookup(Framework, criteria);

        public GroupLookup LookupGroupsReplace(object value, OperatorEnum op, CriteriaColumn column) =>
            new GroupLookup(Framework, new[] { new Criteria(LogicalOperator.End, 0, 0, column, op, value) });

        public OpportunityLookup LookupOpportunitiesReplace(Criteria[] criteria) => new OpportunityLookup(Framework, criteria);
    }

    // Evaluates criteria over saved records and orders the result by sort criteria.
    internal static class Query
    {
        internal static List<T> Run<T>(IEnumerable<T> records, Criteria[] criteria, SortCriteria[] sort) where T : MutableEntity
        {
            // Slots left null by the caller are no condition; the list ends at the first End.
            var list = new List<Criteria>();
            foreach (var c in (criteria ?? new Criteria[0]).Where(c => c != null))
            {
                list.Add(c);
                if (c.LogicalOperator == LogicalOperator.End) break;
            }
            if (list.Any(c => c.Column == null)) throw new InvalidOperationException("A criteria has no column.");
            var expression = new Expression(list);
            var found = records.Where(expression.Matches).ToList();
            var keys = (sort ?? new SortCriteria[0]).Where(s => s?.Field != null).ToList();
            if (keys.Count == 0) return found;
            return found.OrderBy(r => r, Comparer<T>.Create((a, b) =>
            {
                foreach (var k in keys)
                {
                    int order = Order(k.Field as DBFieldDescriptor, k.Field.GetValue(a), k.Field.GetValue(b));
                    if (order != 0) return k.Direction == ListSortDirection.Descending ? -order : order;
                }
                return 0;
            })).ToList();
        }

        // Reads "(" condition ")" join ... with AND binding tighter than OR.
        private class Expression
        {
            private readonly List<object> tokens = new List<object>();
            private MutableEntity record;
            private int at;

            internal Expression(List<Criteria> criteria)
            {
                for (int i = 0; i < criteria.Count; i++)
                {
                    var c = criteria[i];
                    tokens.AddRange(Enumerable.Repeat<object>("(", c.LeftParens));
                    tokens.Add(c);
                    tokens.AddRange(Enumerable.Repeat<object>(")", c.RightParens));
                    if (i < criteria.Count - 1) tokens.Add(c.LogicalOperator);
                }
            }

            internal bool Matches(MutableEntity record)
            {
                this.record = record;
                at = 0;
                return tokens.Count == 0 || Or();
            }

            private object Next => at < tokens.Count ? tokens[at] : null;

            private bool Or()
            {
                bool result = And();
                while (Next is LogicalOperator op && op == LogicalOperator.Or) { at++; result = And() | result; }
                return result;
            }

            private bool And()
            {
                bool result = Term();
                while (Next is LogicalOperator op && op == LogicalOperator.And) { at++; result = Term() & result; }
                return result;
            }

            private bool Term()
            {
                if (Next as string == "(")
                {
                    at++;
                    bool result = Or();
                    if (Next as string == ")") at++;
                    return result;
                }
                var c = (Criteria)tokens[at++];
                return Test(c.Column.Field, c.Operator, c.Column.Field.GetValue(record), c.Value);
            }
        }

        private enum Kind { Text, YesNo, Number, Date }

        private static Kind KindOf(DBFieldDescriptor field)
        {
            switch (field?.ACTFieldType)
            {
                case FieldDataType.YesNo: return Kind.YesNo;
                case FieldDataType.Number: case FieldDataType.Currency: case FieldDataType.Decimal: return Kind.Number;
                case FieldDataType.Date: case FieldDataType.DateTime: return Kind.Date;
                default: return Kind.Text;
            }
        }

        // One condition on a record's value, compared as the field's type.
        private static bool Test(DBFieldDescriptor field, OperatorEnum op, object value, object wanted)
        {
            if (op == OperatorEnum.ContainsData) return !Blank(value);
            if (op == OperatorEnum.DoesNotContainData) return Blank(value);
            if (wanted is ValueEnum special)
            {
                switch (special)
                {
                    case ValueEnum.Empty: wanted = ""; break;
                    case ValueEnum.ContainsData: return (op == OperatorEnum.NotEqualTo) == Blank(value);
                    case ValueEnum.True: wanted = true; break;
                    case ValueEnum.False: wanted = false; break;
                    case ValueEnum.flCurrentDate: wanted = DateTime.Today; break;
                }
            }
            string text = Text(value), wantedText = Text(wanted);
            DateTime? date = Date(value), wantedDate = Date(wanted);
            decimal number = Number(wanted) ?? 0;
            switch (op)
            {
                case OperatorEnum.EqualTo: return Blank(wanted) ? Blank(value) : Compare(field, value, wanted) == 0;
                case OperatorEnum.NotEqualTo: return !Test(field, OperatorEnum.EqualTo, value, wanted);
                case OperatorEnum.Contains: return text.IndexOf(wantedText, StringComparison.OrdinalIgnoreCase) >= 0;
                case OperatorEnum.StartsWith: return text.StartsWith(wantedText, StringComparison.OrdinalIgnoreCase);
                case OperatorEnum.EndsWith: return text.EndsWith(wantedText, StringComparison.OrdinalIgnoreCase);
                case OperatorEnum.GreaterThan: return Compare(field, value, wanted) > 0;
                case OperatorEnum.GreaterThanOrEqualTo: return Compare(field, value, wanted) >= 0;
                case OperatorEnum.LessThan: return Compare(field, value, wanted) < 0;
                case OperatorEnum.LessThanOrEqualTo: return Compare(field, value, wanted) <= 0;
                case OperatorEnum.OnOrAfter: return date.HasValue && wantedDate.HasValue && date.Value.Date >= wantedDate.Value.Date;
                case OperatorEnum.OnOrBefore: return date.HasValue && wantedDate.HasValue && date.Value.Date <= wantedDate.Value.Date;
                // Between takes "low;high".
                case OperatorEnum.Between:
                    var range = wantedText.Split(';');
                    return range.Length == 2 && Compare(field, value, range[0].Trim()) >= 0 && Compare(field, value, range[1].Trim()) <= 0;
                // The day counts go back or forward from today.
                case OperatorEnum.WithinLast: return date.HasValue && date.Value.Date <= DateTime.Today && date.Value.Date >= DateTime.Today.AddDays(-(double)number);
                case OperatorEnum.WithinNext: return date.HasValue && date.Value.Date >= DateTime.Today && date.Value.Date <= DateTime.Today.AddDays((double)number);
                case OperatorEnum.OlderThan: return date.HasValue && date.Value.Date < DateTime.Today.AddDays(-(double)number);
                case OperatorEnum.AfterNext: return date.HasValue && date.Value.Date > DateTime.Today.AddDays((double)number);
                case OperatorEnum.MonthEquals: return date.HasValue && date.Value.Month == number;
                case OperatorEnum.DayEquals: return date.HasValue && date.Value.Day == number;
                case OperatorEnum.YearEquals: return date.HasValue && date.Value.Year == number;
                default: return false;
            }
        }

        // Compares a value with a wanted one as the field's type: text ignoring case, numbers, dates
        // (by day when the wanted date has no time) and yes/no (unset is no). Null when either side
        // is blank or does not read as that type.
        private static int? Compare(DBFieldDescriptor field, object value, object wanted, bool exact = false)
        {
            switch (KindOf(field))
            {
                case Kind.YesNo:
                    bool? a = YesNo(value), b = YesNo(wanted);
                    return a.HasValue && b.HasValue ? a.Value.CompareTo(b.Value) : (int?)null;
                case Kind.Number:
                    decimal? x = Number(value), y = Number(wanted);
                    return x.HasValue && y.HasValue ? x.Value.CompareTo(y.Value) : (int?)null;
                case Kind.Date:
                    DateTime? d = Date(value), e = Date(wanted);
                    if (!d.HasValue || !e.HasValue) return null;
                    return !exact && e.Value.TimeOfDay == TimeSpan.Zero ? d.Value.Date.CompareTo(e.Value) : d.Value.CompareTo(e.Value);
                default:
                    if (Blank(value) || Blank(wanted)) return null;
                    return string.Compare(Text(value), Text(wanted), StringComparison.OrdinalIgnoreCase);
            }
        }

        // Sort order of two values of a field: blanks first, then as the field's type.
        private static int Order(DBFieldDescriptor field, object a, object b)
        {
            if (Blank(a) || Blank(b)) return Blank(b).CompareTo(Blank(a));
            return Compare(field, a, b, true) ?? string.Compare(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
        }

        private static bool Blank(object value) => value == null || value is DBNull || (value is string s && s.Trim().Length == 0);

        private static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";

        private static bool? YesNo(object value)
        {
            if (value == null) return false;
            if (value is bool b) return b;
            if (bool.TryParse(Text(value), out b)) return b;
            var n = Number(value);
            return n.HasValue ? n.Value != 0 : (bool?)null;
        }

        private static decimal? Number(object value)
        {
            if (value is IConvertible && !(value is string) && !(value is DateTime) && !(value is bool) && !Blank(value))
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            string text = Text(value);
            return decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out var n)
                || decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out n) ? n : (decimal?)null;
        }

        private static DateTime? Date(object value)
        {
            if (value is DateTime d) return d;
            string text = Text(value);
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }
    }
}
