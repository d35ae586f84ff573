/*
 * Helper methods over the Act.Framework API that read field metadata (primary flag, picklist name,
 * default value, text length), create company and contact records, and run lookups that return
 * companies or contacts. The metadata methods map the caller's EntityType to a framework record
 * type with GetACTEntityType and read that type's field descriptors. GetFieldLength keeps the
 * lengths it finds in the shared AllCachedFields list, which DumpFieldCache empties. The create
 * methods copy fixed address and phone fields, then caller-supplied name/value pairs, through
 * SetData and call Update once at the end. The lookup methods resolve field names to criteria
 * columns through ACTGetDBFieldName, ACTGetDBTableName or ACTGetDBFieldObject, build Criteria
 * arrays and run them through the framework lookup. ACTGetCompaniesXML first turns an XML table
 * into the parallel arrays that the array form of ACTGetCompanies takes.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;
using System.Xml;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Keystroke.SQLFunctions;
using cMs = Microsoft.VisualBasic.Strings;

namespace ACTFMFunctions
{
    #region Initialize
    public partial class ACTFMFunctions
    {
        //--------------------------------------------------------------------
        // Function Group:  - General helper functions
        //--------------------------------------------------------------------
        public static bool GetPrimary(ActFramework actfm, string FieldName, EntityType EntityType)
        {
            // The caller's EntityType is mapped to the framework RecordType, so the descriptor set
            // read on the next line is the one for that record kind.
            Act.Framework.RecordType ACTEntityType = (RecordType)GetACTEntityType(EntityType);

            // Reads IsPrimary from the descriptor found by name; the if/else only turns that flag
            // into the return value.
            if (actfm.Fields.GetFields(ACTEntityType)[FieldName].IsPrimary)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the name of the picklist tied to a field. It scans the field's attributes for
        /// one whose runtime type name matches the picklist attribute type, compared
        /// case-insensitively. It returns an empty string when no such attribute exists or any step
        /// throws.
        /// </summary>
        public static String GetPicklistName(ActFramework actfm, string FieldName, EntityType EntityType)
        {
            int i = 0;
            RecordType ACTEntityType = (RecordType)GetACTEntityType(EntityType);
            FieldDescriptorCollection ActFields = actfm.Fields.GetFields(ACTEntityType);
            FieldDescriptor ThisField = default(FieldDescriptor);
            ThisField = ActFields[FieldName];
            string returnValue = "";
            // The field is looked up before this try, but its Attributes are read inside it, so a
            // null descriptor ends in the outer catch and yields an empty string.
            try
            {
                PickListAttribute CurrentPickListAttribute;
                checked
                {
                    var loopTo = ThisField.Attributes.Count - 1;
                    // The loop does not stop at the first match; if several attributes match, the
                    // picklist of the last one is returned.
                    for (i = 0; i <= loopTo; i++)
                        if (string.Equals(ThisField.Attributes[i].GetType().ToString(), "Act.FrameWork.Database.PickListAttribute", StringComparison.OrdinalIgnoreCase))
                        {
                            // A failure for one attribute, from the cast or from fetching the
                            // picklist by id, resets the result to empty but lets the loop go on.
                            try
                            {
                                CurrentPickListAttribute = (PickListAttribute)ThisField.Attributes[i];
                                returnValue = actfm.PickLists.GetPickList(CurrentPickListAttribute.PickListID).Name;
                            }
                            catch (Exception)
                            {
                                returnValue = "";
                            }
                        }
                }
            }
            catch (Exception)
            {
                returnValue = "";
            }

            return returnValue;
        }
        /// <summary>
        /// Returns a field's default value as text, using the same type-name scan as
        /// GetPicklistName but for the default value attribute. With no match it returns an empty
        /// string; there is no try here, so framework errors reach the caller.
        /// </summary>
        public static String GetDefaultValue(ActFramework actfm, string FieldName, EntityType EntityType)
        {
            int i = 0;
            RecordType ACTEntityType = (RecordType)GetACTEntityType(EntityType);
            FieldDescriptorCollection ActFields = actfm.Fields.GetFields(ACTEntityType);
            FieldDescriptor ThisField = default(FieldDescriptor);
            ThisField = ActFields[FieldName];
            string returnValue = "";
            checked
            {
                var loopTo = ThisField.Attributes.Count - 1;
                // Every attribute is visited, so the last matching attribute decides the result.
                for (i = 0; i <= loopTo; i++)
                    if (string.Equals(ThisField.Attributes[i].GetType().ToString(), "Act.FrameWork.Database.DefaultValueAttribute", StringComparison.OrdinalIgnoreCase))
                    {
                        // Conversions.ToString turns the stored default into text in the Visual
                        // Basic way, so a non-string default comes back in its string form.
                        returnValue = Conversions.ToString(((DefaultValueAttribute)ThisField.Attributes[i]).DefaultValue);
                    }
            }

            return returnValue;
        }

        /// <summary>
        /// Replaces the shared length cache with an empty list, so the next GetFieldLength call
        /// reads lengths again from the field descriptors.
        /// </summary>
        internal static void DumpFieldCache()
        {
            AllCachedFields = new ArrayList();
        }

        /// <summary>
        /// Returns the maximum text length of a field, or 0 when the field has no length attribute
        /// or cannot be found. Results are kept in the shared AllCachedFields list, keyed on the
        /// upper-cased name plus EntityType, so repeat calls for the same field skip the descriptor
        /// scan.
        /// </summary>
        public static int GetFieldLength(ActFramework actfm, string FieldName, EntityType EntityType)
        {
            int i = 0;

            // First determine if we ahve Cached values
            if (AllCachedFields is null)
            {
                AllCachedFields = new ArrayList();
            }

            checked
            {
                // With an empty cache the bound is -1 and the loop body never runs.
                var loopTo = AllCachedFields.Count - 1;
                for (i = 0; i <= loopTo; i++)
                {
                    // Both names are upper-cased before the ordinal compare, so "city" finds an
                    // entry cached as "City". The entity type must also match, so a field of the
                    // same name on another record type is kept apart.
                    if (string.Equals(((CachedField)AllCachedFields[i]).Name.ToUpper(), FieldName.ToUpper(), StringComparison.Ordinal) & ((CachedField)AllCachedFields[i]).EntityType == EntityType)
                    {
                        // The cached entry's Length member is read late-bound through dynamic and
                        // converted to int.
                        return Conversions.ToInteger(((dynamic)AllCachedFields[i]).Length);
                    }
                }
            }
            RecordType ACTEntityType = (RecordType)GetACTEntityType(EntityType);
            FieldDescriptorCollection ActFields = actfm.Fields.GetFields(ACTEntityType);
            FieldDescriptor TestField = default(FieldDescriptor);
            // first get it by name
            TestField = ActFields[FieldName];

            // Now check everything..
            checked
            {
                var loopTo1 = ActFields.Count - 1;
                // The indexer result is only a starting value. This scan walks every descriptor
                // and keeps the last one whose upper-cased name equals the upper-cased FieldName.
                for (i = 0; i <= loopTo1; i++)
                {
                    if (string.Equals(ActFields[i].Name.ToUpper(), FieldName.ToUpper(), StringComparison.Ordinal))
                    {
                        TestField = ActFields[i];
                    }
                }
            }

            LengthAttribute StringLength = null;
            checked
            {
                // TestField and its Attributes are checked for null first, so a missing field just
                // leaves StringLength null.
                if (TestField != null)
                {
                    if (TestField.Attributes != null)
                    {
                        var loopTo2 = TestField.Attributes.Count - 1;
                        for (i = 0; i <= loopTo2; i++)
                        {
                            if (TestField.Attributes[i] is LengthAttribute)
                            {
                                StringLength = (LengthAttribute)TestField.Attributes[i];
                                // cache it for future reference
                                AllCachedFields.Add(new CachedField(TestField, EntityType));
                            }
                        }
                    }
                }

                int returnValue = 0;
                // When no length attribute was found, StringLength is null and reading Length
                // throws; the catch turns that into a result of 0.
                try
                {
                    returnValue = StringLength.Length;
                }
                catch (Exception)
                {
                    returnValue = 0;
                }

                return returnValue;
            }
        }


        // Company Delete / Create / Update
        public Act.Framework.Companies.Company ACTCreateCompany(ACTCompany Company)
        {
            // Creates a company through the framework and returns it after Update. Name is set as
            // a property, while each other field goes through SetData by its field name.
            Act.Framework.Companies.Company NewCompany = ACTFM.Companies.CreateCompany();
            NewCompany.Name = Company.Name;

            SetData(NewCompany, "Address 1", Company.Address1);
            SetData(NewCompany, "Address 2", Company.Address2);
            SetData(NewCompany, "Address 3", Company.Address3);
            SetData(NewCompany, "City", Company.City);
            SetData(NewCompany, "State", Company.State);
            SetData(NewCompany, "Zip", Company.Zip);
            SetData(NewCompany, "Country", Company.Country);
            SetData(NewCompany, "Phone", Company.Phone);
            SetData(NewCompany, "Fax_Phone", Company.Fax);
            SetData(NewCompany, "Website", Company.Website);

            // Caller-supplied pairs run after the fixed fields, so a pair naming "City" replaces
            // the City value set above. Fields[i] and Values[i] are matched by index, and
            // FieldCount() sets how many pairs are read, so Values must hold at least that many
            // entries.
            if (Company.Fields != null)
            {
                checked
                {
                    var loopTo = Company.FieldCount() - 1;
                    for (int i = 0, loopTo1 = loopTo; i <= loopTo1; i++)
                        SetData(NewCompany, Company.Fields[i], Company.Values[i]);
                }
            }

            // Update runs once, after every field has been set.
            NewCompany.Update();

            return NewCompany;
        }

        /// <summary>
        /// Builds a compound company lookup from an XML document whose first table holds one row
        /// per criterion, then runs it through the array overload of ACTGetCompanies.
        /// </summary>
        public Act.Framework.Companies.CompanyList ACTGetCompaniesXML(string TheXML)
        {
            DataTable ParsedDocumentXML;
            if (true)
            {
                var ds = new DataSet();
                // The reader prohibits DTD processing and has no resolver, so a document carrying
                // a DTD is rejected and no external resource is fetched while reading.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = XmlReader.Create(Parser.StringToStream(TheXML), readerSettings))
                {
                    ds.ReadXml(reader);
                }
                // Only the first table the DataSet infers is used, and its columns are read by
                // position, not by name.
                ParsedDocumentXML = ds.Tables[0];
            }

            checked
            {
                int RowCount = ParsedDocumentXML.Rows.Count;
                DataRow currentRow;
                int x;

                // Each of the six arrays gets one slot per row, so index x across all of them
                // describes the same criterion.
                string[] lFieldName = new string[RowCount];
                string[] lFieldValue = new string[RowCount];

                Act.Framework.Lookups.LogicalOperator[] lJoinOperator = new Act.Framework.Lookups.LogicalOperator[RowCount];
                Act.Framework.Lookups.OperatorEnum[] lSearchType = new Act.Framework.Lookups.OperatorEnum[RowCount];

                byte[] lLeftParens = new byte[RowCount], lRightParens = new byte[RowCount];

                // With zero rows every array is empty and the array overload receives an empty
                // criteria set.
                var loopTo = RowCount - 1;
                for (x = 0; x <= loopTo; x++)
                {
                    currentRow = ParsedDocumentXML.Rows[x];

                    // Column 2 is the field name and column 4 the value to compare.
                    lFieldName[x] = Conversions.ToString(currentRow[2]);
                    lFieldValue[x] = Convert.ToString(currentRow[4]);

                    // Column 6 holds the join text; anything other than "And", "Or" or "End"
                    // leaves the slot at the enum's zero value.
                    switch (Parser.GetString(currentRow[6]))
                    {
                        case "And":
                            {
                                lJoinOperator[x] = Act.Framework.Lookups.LogicalOperator.And;
                                break;
                            }

                        case "Or":
                            {
                                lJoinOperator[x] = Act.Framework.Lookups.LogicalOperator.Or;
                                break;
                            }

                        case "End":
                            {
                                lJoinOperator[x] = Act.Framework.Lookups.LogicalOperator.End;
                                break;
                            }
                    }

                    // Column 3 holds the operator text. Several operators accept two spellings,
                    // such as "On Or After" and "On or After", and the day-count ones also accept
                    // a "[days]" suffix. Text that matches no case leaves the slot at the enum's
                    // zero value.
                    switch (Parser.GetString(currentRow[3]))
                    {
                        case "Between":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.Between;
                                break;
                            }

                        case "Contains":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.Contains;
                                break;
                            }

                        case "Contains Data":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.ContainsData;
                                break;
                            }

                        case "Does Not Contain Data":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.DoesNotContainData;
                                break;
                            }

                        case "Ends With":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.EndsWith;
                                break;
                            }

                        case "Equal To":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.EqualTo;
                                break;
                            }

                        case "Greater Than":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.GreaterThan;
                                break;
                            }

                        case "Greater Than Or Equal To":
                        case "Greater Than or Equal To":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.GreaterThanOrEqualTo;
                                break;
                            }

                        case "Less Than":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.LessThan;
                                break;
                            }

                        case "Less Than Or Equal To":
                        case "Less Than or Equal To":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.LessThanOrEqualTo;
                                break;
                            }

                        case "Not Equal To":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.NotEqualTo;
                                break;
                            }

                        case "On Or After":
                        case "On or After":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.OnOrAfter;
                                break;
                            }

                        case "On Or Before":
                        case "On or Before":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.OnOrBefore;
                                break;
                            }

                        case "Starts With":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.StartsWith;
                                break;
                            }

                        case "Within Last":
                        case "Within Last [days]":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.WithinLast;
                                break;
                            }

                        case "Within Next":
                        case "Within Next [days]":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.WithinNext;
                                break;
                            }

                        case "Older Than":
                        case "Older Than [days]":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.OlderThan;
                                break;
                            }

                        case "After Next":
                        case "After Next [days]":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.AfterNext;
                                break;
                            }

                        case "Month Equals":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.MonthEquals;
                                break;
                            }

                        case "Day Equals":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.DayEquals;
                                break;
                            }

                        case "Year Equals":
                            {
                                lSearchType[x] = Act.Framework.Lookups.OperatorEnum.YearEquals;
                                break;
                            }
                    }

                    // Parentheses are counted by the length of the text in columns 0 and 5, so
                    // "((" gives 2. The cast runs inside checked, so a text of 256 or more
                    // characters throws OverflowException instead of wrapping.
                    lLeftParens[x] = (byte)(Conversions.ToString(currentRow[0]).Length);
                    lRightParens[x] = (byte)(Conversions.ToString(currentRow[5]).Length);
                }

                // No SortCriteria is passed, so the array overload sorts the results by the
                // Company field ascending.
                return this.ACTGetCompanies(lFieldName, lFieldValue, lJoinOperator, lSearchType, lLeftParens, lRightParens);
            }
        }

        /// <summary>
        /// Runs a lookup of companies on one field. The field is resolved first as a company field
        /// descriptor and, when that returns null, by database table and column name.
        /// </summary>
        public Act.Framework.Companies.CompanyList ACTGetCompanies(string FieldName, string FieldValue, Act.Framework.Lookups.OperatorEnum SearchType = Act.Framework.Lookups.OperatorEnum.EqualTo)
        {
            CriteriaColumn CriteriaField;

            CompanyFieldDescriptor TempField = (CompanyFieldDescriptor)ACTGetDBFieldObject(FieldName, "Company", false, false);
            if (TempField != null)
            {
                CriteriaField = this.ACTFM.Lookups.GetCriteriaColumn(TempField);
            }

            // for non secondary fields directory
            else
            {
                // Table and column names come from the same field name with the same flags, giving
                // the pair that the name-based column lookup needs.
                string MyFieldName = ACTGetDBFieldName(FieldName, "Company", false, false, false);
                string MyTableName = ACTGetDBTableName(FieldName, "Company", false, false, false);

                CriteriaField = this.ACTFM.Lookups.GetCriteriaColumn(MyTableName, MyFieldName, true);
            }

            object ValueToSet;
            // The data-presence operators compare against ValueEnum.Nothing, so FieldValue is
            // ignored for them.
            if (SearchType == OperatorEnum.ContainsData | SearchType == OperatorEnum.DoesNotContainData)
            {
                ValueToSet = ValueEnum.Nothing;
            }
            else
            {
                ValueToSet = FieldValue;
            }

            // Execute Lookup
            var lCriteria = new Act.Framework.Lookups.Criteria[1] { new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.End, (byte)0, (byte)0, CriteriaField, SearchType, ValueToSet) };

            // The single criterion uses End with zero parentheses because nothing follows it; no
            // sort criteria are passed.
            return this.ACTFM.Lookups.LookupCompaniesReplace(lCriteria).GetCompanies();
        }

        /// <summary>
        /// Runs a company lookup from parallel arrays, where index i of each array describes
        /// criterion i. FieldName sets the count, so each other array must be at least that long.
        /// Returns the sorted list, or null on a blank field name or any error.
        /// </summary>
        public Act.Framework.Companies.CompanyList ACTGetCompanies(string[] FieldName, string[] FieldValue, Act.Framework.Lookups.LogicalOperator[] JoiningOperator, Act.Framework.Lookups.OperatorEnum[] SearchType, byte[] LeftParens, byte[] RightParens, Act.Shared.Collections.SortCriteria[] SortCriteria = null)
        {
            // DebugInfo records the step in progress, so the error message in the catch can say
            // where a failure happened.
            string DebugInfo = "Dimming Everythin";
            checked
            {
                var lCriteria = new Act.Framework.Lookups.Criteria[FieldName.Length];
                try
                {
                    // Getting all the fields sorted
                    DebugInfo = "Doing the for i = 0 stuff";
                    var loopTo = FieldName.Length - 1;
                    for (int i = 0; i <= loopTo; i++)
                    {
                        DebugInfo = "Getting MyFieldName and MyTableName for passed value:  " + FieldName[i];
                        // A blank or whitespace-only name ends the whole lookup with null, even
                        // when earlier criteria were fine. This return is inside the try, so no
                        // message is shown.
                        if (string.IsNullOrEmpty(cMs.Trim(FieldName[i])))
                        {
                            return null;
                        }

                        CriteriaColumn CriteriaField = null;

                        // Errors from name resolution are swallowed here so that the
                        // descriptor-based fallback below gets a chance.
                        try
                        {
                            string MyFieldName = ACTGetDBFieldName(FieldName[i], "Company", false, false, false);
                            string MyTableName = ACTGetDBTableName(FieldName[i], "Company", false, false, false);
                            DebugInfo = "Getting cColumn for " + MyTableName + "." + MyFieldName + " (" + FieldName[i] + ")";

                            // first check to see if this column exists
                            CriteriaField = this.ACTFM.Lookups.GetCriteriaColumn(MyTableName, MyFieldName, true);
                        }
                        catch (Exception)
                        {
                        }

                        // another spot we were checking to see if column existed
                        if (CriteriaField is null)
                        {
                            // Fallback: the column comes from the company field descriptor,
                            // fetched with the fourth ACTGetDBFieldObject argument set to true,
                            // unlike the other calls in this method.
                            CriteriaField = this.ACTFM.Lookups.GetCriteriaColumn((CompanyFieldDescriptor)ACTGetDBFieldObject(FieldName[i], "Company", false, true));
                        }

                        DebugInfo = "Setting lCriteria(" + i.ToString() + ")";

                        object CurrentValue;
                        // An empty value forces a data-presence search. For example, ("City", "",
                        // EqualTo) becomes ("City", Nothing, DoesNotContainData). The changed
                        // operator is written into the caller's SearchType array, because arrays
                        // are passed by reference.
                        if (SearchType[i] == OperatorEnum.ContainsData | SearchType[i] == OperatorEnum.DoesNotContainData | string.IsNullOrEmpty(FieldValue[i]))
                        {
                            CurrentValue = ValueEnum.Nothing;
                            if (!(SearchType[i] == OperatorEnum.ContainsData) & !(SearchType[i] == OperatorEnum.DoesNotContainData))
                            {
                                SearchType[i] = OperatorEnum.DoesNotContainData;
                            }
                        }
                        else
                        {
                            CurrentValue = FieldValue[i];
                        }

                        // ColumnLength stays -1 when the column reports no positive length or
                        // reading it throws, and that turns truncation off.
                        int ColumnLength = -1;
                        try
                        {
                            if (CriteriaField.Column.Length > 0)
                                ColumnLength = CriteriaField.Column.Length;
                        }
                        catch (Exception)
                        {
                        }

                        // Sanity check - if a value has more chars than the given field length, truncate it
                        if (ColumnLength > -1 & CurrentValue is string)
                        {
                            // Values longer than the column are cut to the column length. For a
                            // 10-character column, "ABCDEFGHIJKLM" is searched as "ABCDEFGHIJ".
                            // ValueEnum.Nothing is passed on as it is.
                            lCriteria[i] = new Act.Framework.Lookups.Criteria(JoiningOperator[i], LeftParens[i], RightParens[i], CriteriaField, SearchType[i], Strings.Mid(Parser.GetString(CurrentValue), 1, ColumnLength));
                        }
                        else
                        {
                            // Non-string values, and strings when no column length is known, are
                            // passed on unchanged.
                            lCriteria[i] = new Act.Framework.Lookups.Criteria(JoiningOperator[i], LeftParens[i], RightParens[i], CriteriaField, SearchType[i], CurrentValue);
                        }
                    }

                    DebugInfo = "Creating cLookup";

                    CompanyLookup cLookup;
                    var cList = default(CompanyList);
                    cLookup = this.ACTFM.Lookups.LookupCompaniesReplace(lCriteria);

                    DebugInfo = "Getting cList";

                    // Caller sort criteria are used as given; without them the list is sorted by
                    // the Company field ascending.
                    if (SortCriteria != null)
                    {
                        cList = cLookup.GetCompanies(SortCriteria);
                    }
                    else
                    {
                        var lSortCriteria = new Act.Shared.Collections.SortCriteria[1] { new Act.Shared.Collections.SortCriteria(ACTGetDBFieldObject("Company", "Company", false, false), System.ComponentModel.ListSortDirection.Ascending) };
                        cList = cLookup.GetCompanies(lSortCriteria);
                    }

                    return cList;
                }
                catch (Exception ex)
                {
                    // The catch rebuilds every criterion as one line of text and shows them in a
                    // message box together with the failing step, then falls through to return
                    // null. An empty value is shown as ValueEnum.Nothing.
                    int i;
                    string lCriteriaDebugInfo = "";
                    var loopTo1 = lCriteria.Length - 1;
                    for (i = 0; i <= loopTo1; i++)
                    {
                        string FieldValueString;
                        if (string.IsNullOrEmpty(FieldValue[i]))
                        {
                            FieldValueString = "ValueEnum.Nothing";
                        }
                        else
                        {
                            FieldValueString = FieldValue[i];
                        }

                        lCriteriaDebugInfo = lCriteriaDebugInfo + "Criteria(" + i.ToString() + ") = New Criteria(" + JoiningOperator[i].ToString() + ", (" + LeftParens[i].ToString() + "), (" + RightParens[i].ToString() + "), " + FieldName[i] + ", " + SearchType[i].ToString() + ", " + FieldValueString + ")" + '\r' + '\n';
                    }

                    Interaction.MsgBox("ACTGetCompanies:  " + ex.Message + '\r' + '\n' + "Error occurred while " + DebugInfo + '\r' + '\n' + lCriteriaDebugInfo + '\r' + '\n' + "There are " + lCriteria.Length.ToString() + " criteria total.");
                }

                return null;
            }
        }

        // Contact Create / Delete / Update
        public Act.Framework.Contacts.Contact ACTCreateContact(ACTContact ThisContact)
        {
            // Creates a contact from an ACTContact and saves it with one Update call. Each
            // standard field is set in its own try block, so a field that fails is skipped and the
            // rest are still set.
            Act.Framework.Contacts.Contact NewContact = this.ACTFM.Contacts.CreateContact();

            // Without a FullName, first and last names are joined with a space and trimmed, so
            // FirstName "Ann" with an empty LastName gives "Ann", not "Ann ".
            if (string.IsNullOrEmpty(ThisContact.FullName))
            {
                NewContact.FullName = cMs.Trim(ThisContact.FirstName + " " + ThisContact.LastName);
            }
            else
            {
                NewContact.FullName = ThisContact.FullName;
            }

            try
            {
                // Company is assigned as a property, not through SetData; if the assignment
                // throws, the contact is saved without a company.
                NewContact.Company = ThisContact.Company;
            }
            catch (Exception)
            {
            }

            try
            {
                SetData(NewContact, "Address 1", ThisContact.Address1);
            }
            catch (Exception)
            {
            }

            try
            {
                SetData(NewContact, "Address 2", ThisContact.Address2);
            }
            catch (Exception)
            {
            }

            try
            {
                SetData(NewContact, "Address 3", ThisContact.Address3);
            }
            catch (Exception)
            {
            }

            try
            {
                SetData(NewContact, "City", ThisContact.City);
            }
            catch (Exception)
            {
            }

            try
            {
                SetData(NewContact, "State", ThisContact.State);
            }
            catch (Exception)
            {
            }

            try
            {
                SetData(NewContact, "Zip", ThisContact.Zip);
            }
            catch (Exception)
            {
            }

            try
            {
                SetData(NewContact, "ID/Status", ThisContact.IDStatus);
            }
            catch (Exception)
            {
            }

            try
            {
                SetData(NewContact, "Phone", ThisContact.Phone);
            }
            catch (Exception)
            {
            }

            try
            {
                SetData(NewContact, "Mobile", ThisContact.Mobile);
            }
            catch (Exception)
            {
            }

            try
            {
                SetData(NewContact, "E-mail", ThisContact.Email);
            }
            catch (Exception)
            {
            }

            // Custom pairs run after the standard fields. A pair named CONTACT or FULLNAME, in any
            // letter case, replaces FullName; any other pair goes through SetData, and a failing
            // pair is skipped without stopping the loop.
            if (ThisContact.Fields != null)
            {
                checked
                {
                    var loopTo = ThisContact.FieldCount() - 1;
                    for (int i = 0, loopTo1 = loopTo; i <= loopTo1; i++)
                    {
                        try
                        {
                            if (string.Equals(ThisContact.Fields[i].ToUpper(), "CONTACT", StringComparison.Ordinal) | string.Equals(ThisContact.Fields[i].ToUpper(), "FULLNAME", StringComparison.Ordinal))
                            {
                                NewContact.FullName = ThisContact.Values[i];
                            }
                            else
                            {
                                SetData(NewContact, ThisContact.Fields[i], ThisContact.Values[i]);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // Setting the parameter to null clears only this method's local reference; the
            // caller's object is untouched.
            ThisContact = null;
            NewContact.Update();
            return NewContact;
        }

        /// <summary>
        /// Finds the first contact matching one field. For a Boolean field the value is mapped
        /// through Parser.GetBool to ValueEnum.True or ValueEnum.False, so the lookup compares
        /// against the framework's flag values rather than the raw input.
        /// </summary>
        public Act.Framework.Contacts.Contact ACTGetContact(string FieldName, object FieldValue, Act.Framework.Lookups.OperatorEnum SearchType = Act.Framework.Lookups.OperatorEnum.EqualTo)
        {
            // The descriptor is cast to ContactFieldDescriptor to read ACTFieldType; if the lookup
            // returns null, reading ACTFieldType throws.
            if (((ContactFieldDescriptor)ACTGetDBFieldObject(FieldName, "Contact", false, false)).ACTFieldType == FieldDataType.Boolean)
            {
                if (Parser.GetBool(FieldValue))
                {
                    FieldValue = ValueEnum.True;
                }
                else
                {
                    FieldValue = ValueEnum.False;
                }
            }

            ContactList cList;
            // The criteria column comes from the same descriptor lookup used for the Boolean check
            // above.
            var CriteriaField = this.ACTFM.Lookups.GetCriteriaColumn((MutableEntityFieldDescriptor)ACTGetDBFieldObject(FieldName, "Contact", false, false));

            // Execute Lookup
            var lCriteria = new Act.Framework.Lookups.Criteria[1] { new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.End, (byte)0, (byte)0, CriteriaField, SearchType, FieldValue) };
            cList = this.ACTFM.Lookups.LookupContactsReplace(lCriteria, true, true).GetContacts();

            // Only the first contact is returned, or null when the lookup finds none.
            if (cList != null && cList.Count > 0)
            {
                return cList[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the first contact matching several fields, all joined by one JoiningOperator and
        /// with no parentheses. Entries of FieldValue for Boolean fields are replaced in the
        /// caller's array with ValueEnum.True or ValueEnum.False.
        /// </summary>
        public Act.Framework.Contacts.Contact ACTGetContact(string[] FieldName, object[] FieldValue, [Optional, DefaultParameterValue(Act.Framework.Lookups.LogicalOperator.And)] Act.Framework.Lookups.LogicalOperator JoiningOperator, [Optional, DefaultParameterValue(Act.Framework.Lookups.OperatorEnum.EqualTo)] Act.Framework.Lookups.OperatorEnum SearchType)
        {
            checked
            {
                ContactList cList = null;
                CriteriaColumn CriteriaField = null;
                var lCriteria = new Act.Framework.Lookups.Criteria[FieldName.Length];
                string MyFieldName, MyTableName;
                int i;

                var loopTo = FieldName.Length - 1;
                for (i = 0; i <= loopTo; i++)
                {
                    // Field names containing "Secondary" are matched by display name against the
                    // secondary lookup columns; if none matches, CriteriaField is null.
                    CriteriaField = null;
                    // Ordinary fields are resolved by table and column name, with a fallback to
                    // the field descriptor when the framework returns no column.
                    if (!Parser.IsInStr(FieldName[i], "Secondary"))
                    {
                        // This is not a secondary Field
                        MyFieldName = ACTGetDBFieldName(FieldName[i], "Contact", false, false, false);
                        MyTableName = ACTGetDBTableName(FieldName[i], "Contact", false, false, false);

                        // first check to see if this column exists
                        CriteriaField = this.ACTFM.Lookups.GetCriteriaColumn(MyTableName, MyFieldName, true);

                        // if the column does not exist(cColumn = Nothing) then check the fields
                        // using the Full field name
                        if (CriteriaField is null)
                        {
                            CriteriaField = this.ACTFM.Lookups.GetCriteriaColumn((MutableEntityFieldDescriptor)ACTGetDBFieldObject(FieldName[i], "Contact", false, true));
                        }
                    }
                    else
                    {
                        // The secondary lookup columns are fetched again for each secondary name,
                        // and the first column whose display name matches case-insensitively is
                        // used.
                        var lColumns = ACTGetSecondaryLookupFields();
                        var loopTo1 = lColumns.Length - 1;
                        for (int j = 0; j <= loopTo1; j++)
                        {
                            if (string.Equals(lColumns[j].DisplayName.ToUpper(), FieldName[i].ToUpper(), StringComparison.Ordinal))
                            {
                                CriteriaField = lColumns[j];
                                break;
                            }
                        }
                    }

                    // Only the last pass forces End, so earlier criteria keep the passed operator.
                    // JoiningOperator is a by-value parameter, so the caller's value is not
                    // changed.
                    if (i == FieldName.Length - 1)
                    {
                        JoiningOperator = Act.Framework.Lookups.LogicalOperator.End;
                    }

                    if (((ContactFieldDescriptor)ACTGetDBFieldObject(FieldName[i], "Contact", false, false)).ACTFieldType == FieldDataType.Boolean)
                    {
                        if (Parser.GetBool(FieldValue[i]))
                        {
                            FieldValue[i] = ValueEnum.True;
                        }
                        else
                        {
                            FieldValue[i] = ValueEnum.False;
                        }
                    }

                    // A null or empty value becomes a data-presence search against
                    // ValueEnum.Nothing: ContainsData when that was the requested operator,
                    // DoesNotContainData for any other.
                    if (FieldValue[i] is null || FieldValue[i] as string == "")
                    {
                        if (SearchType != OperatorEnum.ContainsData)
                        {
                            lCriteria[i] = new Act.Framework.Lookups.Criteria(JoiningOperator, (byte)0, (byte)0, CriteriaField, OperatorEnum.DoesNotContainData, ValueEnum.Nothing);
                        }
                        else
                        {
                            lCriteria[i] = new Act.Framework.Lookups.Criteria(JoiningOperator, (byte)0, (byte)0, CriteriaField, OperatorEnum.ContainsData, ValueEnum.Nothing);
                        }
                    }
                    else
                    {
                        lCriteria[i] = new Act.Framework.Lookups.Criteria(JoiningOperator, (byte)0, (byte)0, CriteriaField, SearchType, FieldValue[i]);
                    }
                }

                // The lookup runs once with every criterion, and only the first contact found is
                // returned.
                cList = this.ACTFM.Lookups.LookupContactsReplace(lCriteria, true, true).GetContacts();

                if (cList != null && cList.Count > 0)
                {
                    var returnValue = cList[0];
                    cList = null;
                    lCriteria = null;
                    MyFieldName = null;
                    MyTableName = null;
                    i = 0;
                    return returnValue;
                }

                // Only the no-match path forces a garbage collection before returning null.
                cList = null;
                lCriteria = null;
                MyFieldName = null;
                MyTableName = null;
                GC.Collect();
                return null;
            }
        }

        /// <summary>
        /// Returns every contact matching one field, or null if any step throws. The column is
        /// first looked up in the Contacts table by the raw field name, then through the field
        /// descriptor.
        /// </summary>
        public Act.Framework.Contacts.ContactList ACTGetContacts(string FieldName, object FieldValue, Act.Framework.Lookups.OperatorEnum SearchType = Act.Framework.Lookups.OperatorEnum.EqualTo)
        {
            try
            {
                var CriteriaField = this.ACTFM.Lookups.GetCriteriaColumn("Contacts", FieldName, false);
                if (CriteriaField is null)
                    CriteriaField = this.ACTFM.Lookups.GetCriteriaColumn((MutableEntityFieldDescriptor)ACTGetDBFieldObject(FieldName, "Contact", false, false));

                Act.Framework.Lookups.Criteria[] lCriteria;
                object ValueToSet;
                // Data-presence operators use ValueEnum.Nothing and Boolean fields use
                // ValueEnum.True or False. Dates become text in the format yyyy-M-d, so months and
                // days have no leading zero. Strings pass through, and other values are converted
                // with Conversions.ToString.
                if (SearchType == OperatorEnum.ContainsData | SearchType == OperatorEnum.DoesNotContainData)
                {
                    ValueToSet = ValueEnum.Nothing;
                }
                else if (((ContactFieldDescriptor)ACTGetDBFieldObject(FieldName, "Contact", false, false)).ACTFieldType == FieldDataType.Boolean)
                {
                    if (Parser.GetBool(FieldValue))
                    {
                        ValueToSet = ValueEnum.True;
                    }
                    else
                    {
                        ValueToSet = ValueEnum.False;
                    }

                    FieldValue = ValueToSet;
                }
                else if (FieldValue is DateTime)
                {
                    ValueToSet = Conversions.ToDate(FieldValue).ToString("yyyy-M-d");
                }
                else if (FieldValue is string)
                {
                    ValueToSet = FieldValue;
                }
                else
                {
                    ValueToSet = Conversions.ToString(FieldValue);
                }

                // A single criterion with End and no parentheses, as in the other single-field
                // lookups.
                lCriteria = new Act.Framework.Lookups.Criteria[1] { new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.End, (byte)0, (byte)0, CriteriaField, SearchType, ValueToSet) };

                return this.ACTFM.Lookups.LookupContactsReplace(lCriteria, true, true).GetContacts();
            }
            catch (Exception)
            {
            }

            // Any exception from column resolution, the descriptor cast or the lookup is swallowed
            // and shows up only as this null.
            return null;
        }
        #endregion
    }
}
