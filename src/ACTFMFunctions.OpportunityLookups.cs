/*
 * Creates opportunities, finds them by field values and builds the sort orders for those searches,
 * all through the ACTFM framework object held by the partial class. ACTCreateOpportunity creates a
 * record, sets its values, links it, saves it, adds products and then saves it again.
 * Opportunities are found in one of two ways: the two-array overload filters every opportunity in
 * memory, and the criteria overload turns parallel arrays into lookup criteria for the framework.
 * ACTGetOpportunitiesXML reads those arrays from XML rows and hands them to the criteria overload.
 * CachedField and ACTCompany are small holders of a field's details and of a company's values.
 */
using Act.Framework;
using Act.Framework.ComponentModel;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Lookups;
using Act.Framework.MetaData;
using Act.Framework.Opportunities;
using Act.Shared.Collections;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace ACTFMFunctions
{
    public partial class ACTFMFunctions
    {
        /// <summary>
        /// Returns the saved opportunity. Process and Stage are indexes into the active processes
        /// and that process's stages. LinkTo may be a contact, company or group. Products and
        /// ProductQuantity are read by the same index, and RecordManager is a user name looked up
        /// by the framework.
        /// </summary>
        public Opportunity ACTCreateOpportunity(object LinkTo, string Name, int Probability, DateTime estCloseDate, bool MakeItPrivate, int Process, int Stage, double OppTotal, Product[] Products = null, double[] ProductQuantity = null, string RecordManager = "")
        {
            Opportunity NewOpp = null;
            // The stage is looked up before CreateOpportunity, so a Process or Stage index that
            // fails here leaves no opportunity created.
            Stage objStage = ACTFM.StageManager.ActiveProcesses[Process].Stages[Stage];
            try
            {
                // Each step has its own try. A failure to create the opportunity or to set one of
                // its values goes on to the caller, so no half-filled opportunity is returned.
                // The links, products and record manager are left as they are when they fail.
                NewOpp = ACTFM.Opportunities.CreateOpportunity();
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                NewOpp.Name = Name;
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                NewOpp.Status = OpportunityStatus.Open;
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                NewOpp.Stage = objStage;
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                NewOpp.EstimatedCloseDate = estCloseDate;
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                NewOpp.IsPrivate = MakeItPrivate;
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                NewOpp.Probability = Probability;
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                // LinkTo is linked by its type. Any object other than a contact, company or group
                // is not linked.
                if (LinkTo is Act.Framework.Contacts.Contact)
                    NewOpp.UpdateContacts(new[] { ((Act.Framework.Contacts.Contact)LinkTo).ID }, new Guid[] { });
                else if (LinkTo is Act.Framework.Companies.Company)
                    NewOpp.UpdateCompanies(new[] { ((Act.Framework.Companies.Company)LinkTo).ID }, new Guid[] { });
                else if (LinkTo is Act.Framework.Groups.Group)
                    NewOpp.UpdateGroups(new[] { ((Act.Framework.Groups.Group)LinkTo).ID }, new Guid[] { });
            }
            catch (Exception)
            {
            }

            try
            {
                // This first Update saves the record before the products are added. The values set
                // after this point are saved by the Update at the end.
                NewOpp.Update();
            }
            catch (Exception)
            {
            }

            // The number of products added by the loop below, so the fallback adds only the rest.
            int ProductsAdded = 0;
            try
            {
                if (!(Products is null))
                {
                    // Trace with three products and quantities {2, 5}: products 0 and 1 are added
                    // with quantities 2 and 5. At i = 2, ProductQuantity[2] throws, so
                    // ProductsAdded stays 2, and the fallback adds only product 2, with quantity
                    // 1.
                    for (int i = 0, loopTo = Products.Length - 1; i <= loopTo; i++)
                    {
                        Product p = Products[i];
                        OpportunityProduct NewProduct1 = ACTFM.Products.OpportunityProductManager.CreateCustomEntity();
                        NewProduct1.Name = p.Name;
                        NewProduct1.ProductID = p.ID;
                        NewProduct1.Cost = p.Cost;
                        NewProduct1.Price = p.Price;
                        // Each product is added with its quantity from ProductQuantity (1 when that
                        // is null) and no discount. Each product goes in through its own
                        // UpdateProducts call.
                        NewProduct1.Quantity = ProductQuantity is null ? decimal.One : (decimal)ProductQuantity[i];
                        NewProduct1.Discount = decimal.Zero;
                        NewProduct1.ItemNumber = p.ItemNumber;
                        // this will add it to the opportunity
                        NewOpp.UpdateProducts(new OpportunityProduct[1] { NewProduct1 }, null);
                        ProductsAdded = i + 1;
                    }
                }
            }
            catch (Exception)
            {
                // This fallback runs only when the first loop throws. Products added before the
                // throw stay on the opportunity, and here the rest of the array is added in a
                // single call.
                try
                {
                    // The products are gathered first and added together by the UpdateProducts
                    // call below, so a failure there adds none of this remainder.
                    var products = new List<object>();
                    // To use these product items with the opportunity, 
                    // create them using CreateCustomEntity with the 
                    // OpportunityProduct SubEntity
                    var prodMgr = ACTFM.CustomEntities.GetSubEntityManager<OpportunityProduct>("OpportunityProduct");
                    // A product with no entry in ProductQuantity (null or shorter) gets quantity 1.
                    for (int i = ProductsAdded, loopTo = Products.Length - 1; i <= loopTo; i++)
                    {
                        OpportunityProduct op = prodMgr.CreateCustomEntity();
                        op.Name = Products[i].Name;
                        op.Price = Products[i].Price;
                        op.Quantity = ProductQuantity is null || i >= ProductQuantity.Length ? decimal.One : (decimal)ProductQuantity[i];
                        op.ItemNumber = Products[i].ItemNumber;
                        op.Cost = Products[i].Cost;
                        products.Add(op);
                    }
                    NewOpp.UpdateProducts(products.Cast<OpportunityProduct>().ToArray(), null);
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // Both the lookup of the user and the setting of the record manager swallow their
                // errors. A name that cannot be resolved or set leaves the record manager unset by
                // this method, and the opportunity is still saved below.
                var user = ACTFM.Users.GetUser(RecordManager);
                try
                {
                    NewOpp.SetRecordManager(user);
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // The total comes from the caller's OppTotal, not from the products added above. A
                // double too large for decimal, or NaN, makes this cast throw, and the error goes
                // on to the caller.
                NewOpp.ProductTotal = (decimal)OppTotal;
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                // The open date is the local time of this call, not a value from the caller.
                NewOpp.OpenDate = DateTime.Now;
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                // This second save writes the products, record manager, total and open date set
                // since the first Update. A failure here is rethrown.
                NewOpp.Update();
            }
            catch (Exception)
            {
                throw;
            }

            return NewOpp;
        }

        /// <summary>
        /// Returns every opportunity for which each FieldName[i] matches FieldValue[i]. The
        /// criteria work as an AND, so one mismatch excludes the record. When either array is null,
        /// every opportunity is returned.
        /// </summary>
        public Opportunity[] ACTGetOpportunities(string[] FieldName, object[] FieldValue)
        {
            var opps = new ArrayList();
            OpportunityList oppList = ACTFM.Opportunities.GetOpportunities(null);
            bool OKToUse = true;
            // Every opportunity is loaded and the filter runs in memory, so the cost grows with
            // the total number of opportunities, not with the number of matches.
            foreach (Opportunity o in oppList)
            {
                OKToUse = true;
                if (FieldName is object & FieldValue is object)
                {
                    // FieldValue needs at least FieldName.Length entries. The comparison uses
                    // Visual Basic equality with binary text comparison, so text must match in
                    // case. The loop does not stop at the first mismatch, but one mismatch is
                    // enough to exclude the record.
                    for (int i = 0, loopTo = FieldName.Length - 1; i <= loopTo; i++)
                    {
                        if (!Operators.ConditionalCompareObjectEqual(GetData(o, FieldName[i], false, false, true), FieldValue[i], false))
                            OKToUse = false;
                    }
                }

                if (OKToUse)
                    opps.Add(o);
            }

            // The matches are copied into a typed array in the order the full list gave them. When
            // nothing matches, the array is empty.
            Opportunity[] OpportunityObject = new Opportunity[opps.Count];
            for (int i = 0, loopTo1 = opps.Count - 1; i <= loopTo1; i++)
                OpportunityObject[i] = (Opportunity)opps[i];
            return OpportunityObject;
        }

        /// <summary>
        /// Builds one lookup criterion per field name. All arrays are read by the same index and
        /// need at least FieldName.Length entries. FieldValue and SearchType are rewritten in
        /// place, so the caller sees the converted values. Returns null when a field name is blank.
        /// Any exception is passed on to the caller with the step and criteria it was reached at.
        /// </summary>
        public OpportunityList ACTGetOpportunities(string[] FieldName, object[] FieldValue, LogicalOperator[] JoiningOperator, OperatorEnum[] SearchType, byte[] LeftParens, byte[] RightParens, SortCriteria[] SortCriteria = null)
        {
            // ErrorSpot names the step reached and is put into the error text. A failure in
            // GetEntities or GetColumnsByEntity is reported with this first value, because it
            // changes only after the columns are read.
            string ErrorSpot = "Dimming Everything";
            OpportunityList oppList;
            OpportunityLookup objOppLookup;
            CriteriaColumn ThisCriteriaColumn = null;
            var Criteria = new List<Criteria>();
            // The position in the input arrays of each criterion, for the error text.
            var CriteriaInput = new List<int>();
            string SQLFieldName;
            string SQLTableName;
            string CriteriaText = "";
            object SQLValue = null;
            try
            {
                Entity[] Entities = ACTFM.Lookups.GetEntities();
                Entity myEntity = null;
                // The entity is found by a case-insensitive name match. If more than one matches,
                // the last one wins.
                for (int i = 0, loopTo = Entities.Length - 1; i <= loopTo; i++)
                {
                    if (Entities[i].Name.ToUpper() == "OPPORTUNITY")
                        myEntity = Entities[i];
                }

                CriteriaColumn[] Columns = ACTFM.Lookups.GetColumnsByEntity(myEntity);
                ErrorSpot = "Doing the for i = 0 stuff";
                for (int i = 0, loopTo1 = FieldName.Length - 1; i <= loopTo1; i++)
                {
                    ErrorSpot = "Getting MyFieldName and MyTableName for passed value:  " + FieldName[i];
                    if (string.IsNullOrEmpty(Strings.Trim(FieldName[i])))
                        {
                        return null;
                    }
                    // The database field and table names for the given field drive the first
                    // column search. The plain field name drives the second search.
                    SQLFieldName = ACTGetDBFieldName(FieldName[i], "Opportunity");
                    SQLTableName = ACTGetDBTableName(FieldName[i], "Opportunity");
                    ErrorSpot = "Getting cColumn for " + SQLTableName + "." + SQLFieldName;
                    // First pass: the column's upper-cased table name must equal SQLTableName, and
                    // its column name must equal the upper-cased SQLFieldName or pass
                    // Parser.IsInStr with it. The first such column is used.
                    for (int j = 0, loopTo2 = Columns.Length - 1; j <= loopTo2; j++)
                    {
                        // Each column is tested inside its own try, so a column whose table or
                        // column name cannot be read is passed over and the search goes on.
                        try
                        {
                            if ((Columns[j].Table.Name.ToUpper() == (SQLTableName ?? "") & (Columns[j].Column.Name.ToUpper() == SQLFieldName.ToUpper() | Parser.IsInStr(SQLFieldName.ToUpper(), Columns[j].Column.Name.ToUpper()))))
                            {
                                ThisCriteriaColumn = Columns[j];
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Second pass, run only when the first found nothing: the given field name is
                    // compared case-insensitively with each column's display name and column name.
                    if (ThisCriteriaColumn is null)
                    {
                        for (int j = 0, loopTo3 = Columns.Length - 1; j <= loopTo3; j++)
                        {
                            try
                            {
                                if ((Columns[j].DisplayName.ToUpper() == FieldName[i].ToUpper() | Columns[j].Column.Name.ToUpper() == FieldName[i].ToUpper()))
                                {
                                    ThisCriteriaColumn = Columns[j];
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // A field that matches no column in either pass is skipped with no error. It
                    // adds no criterion and no CriteriaInput entry, so Criteria can be shorter
                    // than FieldName.
                    if (!(ThisCriteriaColumn is null))
                        {
                        ErrorSpot = "Setting lCriteria(" + i.ToString() + ")";

                        // For these two operators only the presence of data is tested, so the
                        // value is not converted and FieldValue[i] is left as it came.
                        if (SearchType[i].Equals(OperatorEnum.ContainsData) | SearchType[i].Equals(OperatorEnum.DoesNotContainData))
                        {
                            SQLValue = ValueEnum.Empty;
                        }
                        else
                        {
                            // When the field has a descriptor, its field type picks the
                            // conversion. Check box, date and number inputs are written back into
                            // FieldValue[i] as converted. When there is no descriptor, the branch
                            // at the DateTime test further down uses only the runtime type of the
                            // value.
                            DBFieldDescriptor FieldObj = ACTGetDBFieldObject(FieldName[i], "Opportunity");
                            if (FieldObj is object)
                            {
                                // A check box compares with the Checked or Unchecked marker, never
                                // with the raw input, so any value Parser.GetBool reads as true
                                // selects Checked.
                                if (Operators.ConditionalCompareObjectEqual(FieldObj.ACTFieldType, FieldDataType.ACTCheckBox, false))
                                {
                                    if (Parser.GetBool(FieldValue[i]))
                                    {
                                        SQLValue = ValueEnum.Checked;
                                    }
                                    else
                                    {
                                        SQLValue = ValueEnum.Unchecked;
                                    }

                                    FieldValue[i] = SQLValue;
                                }
                                else if (Conversions.ToBoolean(Operators.OrObject(Operators.OrObject(Operators.OrObject(Operators.ConditionalCompareObjectEqual(FieldObj.ACTFieldType, FieldDataType.ACTSQLDate, false), Operators.ConditionalCompareObjectEqual(FieldObj.ACTFieldType, FieldDataType.ACTGetDate, false)), Operators.ConditionalCompareObjectEqual(FieldObj.ACTFieldType, FieldDataType.ACTGetUTCdate, false)), Operators.ConditionalCompareObjectEqual(FieldObj.ACTFieldType, FieldDataType.DateTimeString, false))))
                                {
                                    // An input that Parser.GDate cannot convert becomes midnight
                                    // on 1900-01-01, so the criterion still gets a date.
                                    try
                                    {
                                        FieldValue[i] = Parser.GDate(FieldValue[i]);
                                    }
                                    catch (Exception)
                                    {
                                        FieldValue[i] = Conversions.ToDate("1900-01-01 00:00:00");
                                    }

                                    SQLValue = FieldValue[i];
                                }
                                else if (Conversions.ToBoolean(Operators.OrObject(Operators.OrObject(Operators.OrObject(Operators.ConditionalCompareObjectEqual(FieldObj.ACTFieldType, FieldDataType.ACTDecimal, false), Operators.ConditionalCompareObjectEqual(FieldObj.ACTFieldType, FieldDataType.ACTNumber, false)), Operators.ConditionalCompareObjectEqual(FieldObj.ACTFieldType, FieldDataType.ACTMoney, false)), Operators.ConditionalCompareObjectEqual(FieldObj.ACTFieldType, FieldDataType.ACTFloat, false))))
                                {
                                    // An input that cannot be read as a number becomes -1. The
                                    // criterion then compares with -1.
                                    try
                                    {
                                        FieldValue[i] = Conversions.ToDecimal(Parser.GetDouble(FieldValue[i]));
                                    }
                                    catch (Exception)
                                    {
                                        FieldValue[i] = -1;
                                    }

                                    SQLValue = FieldValue[i];
                                }
                                else if (FieldValue[i] is DateTime)
                                {
                                    // With a descriptor of another type, a DateTime value is sent
                                    // as text. Its month and day are not zero-padded here, unlike
                                    // the "yyyy-MM-dd" form used when there is no descriptor.
                                    SQLValue = Conversions.ToDate(FieldValue[i]).ToString("yyyy-M-d");
                                }
                                else if (FieldValue[i] is string)
                                {
                                    // Text is cut to the column's length. With Length 10,
                                    // "abcdefghijkl" becomes "abcdefghij", and "abc" stays "abc".
                                    // A length of 0 or less means no cut.
                                    if (ThisCriteriaColumn.Column.Length > 0)
                                    {
                                        SQLValue = Strings.Mid(Conversions.ToString(FieldValue[i]), 1, ThisCriteriaColumn.Column.Length);
                                    }
                                    else
                                    {
                                        SQLValue = Conversions.ToString(FieldValue[i]);
                                    }
                                }
                                else if (ThisCriteriaColumn.Column.Length > 0)
                                {
                                    SQLValue = Strings.Mid(Conversions.ToString(FieldValue[i]), 1, ThisCriteriaColumn.Column.Length);
                                }
                                else
                                {
                                    SQLValue = Parser.GetString(FieldValue[i]);
                                }
                            }
                            else if (FieldValue[i] is DateTime)
                            {
                                // With no descriptor, a DateTime is sent as zero-padded
                                // year-month-day text, and other values are cut to the column
                                // length as in the branches above.
                                SQLValue = Conversions.ToDate(FieldValue[i]).ToString("yyyy-MM-dd");
                            }
                            else if (FieldValue[i] is string)
                            {
                                if (ThisCriteriaColumn is object)
                                {
                                    if (ThisCriteriaColumn.Column.Length > 0)
                                    {
                                        SQLValue = Strings.Mid(Conversions.ToString(FieldValue[i]), 1, ThisCriteriaColumn.Column.Length);
                                    }
                                    else
                                    {
                                        SQLValue = Conversions.ToString(FieldValue[i]);
                                    }
                                }
                            }
                            else if (ThisCriteriaColumn is object)
                            {
                                if (ThisCriteriaColumn.Column.Length > 0)
                                {
                                    SQLValue = Strings.Mid(Conversions.ToString(FieldValue[i]), 1, ThisCriteriaColumn.Column.Length);
                                }
                                else
                                {
                                    SQLValue = Parser.GetString(FieldValue[i]);
                                }
                            }
                        }

                        // When no branch above produced a value, the raw input is used.
                        if (Operators.ConditionalCompareObjectEqual(SQLValue, null, false))
                        {
                            SQLValue = FieldValue[i];
                        }

                        // This test reads FieldValue[i] after the conversions above, so a check
                        // box, date or number input has already been replaced. For other fields, a
                        // null or empty value under any operator except ContainsData becomes a
                        // search for an empty field. For example, EqualTo with "" turns into
                        // DoesNotContainData.
                        if ((FieldValue[i] == null || Equals(FieldValue[i], "")) && !SearchType[i].Equals(OperatorEnum.ContainsData))
                        {
                            SearchType[i] = OperatorEnum.DoesNotContainData;
                            SQLValue = ValueEnum.Empty;
                        }
                        else if (SearchType[i].Equals(OperatorEnum.ContainsData))
                        {
                            SQLValue = ValueEnum.Empty;
                        }

                        // The joining operator and parenthesis counts come from the same index i
                        // as the field, so a skipped field drops its own join and parentheses with
                        // it.
                        Criteria.Add(new Criteria(JoiningOperator[i], LeftParens[i], RightParens[i], ThisCriteriaColumn, SearchType[i], SQLValue));
                        CriteriaInput.Add(i);
                    }

                    // The column is cleared for each field. Without this, the null test before the
                    // second pass would see the previous field's column, and an unmatched field
                    // would reuse it.
                    ThisCriteriaColumn = null;
                    SQLFieldName = "";
                    SQLTableName = "";
                }

                ErrorSpot = "Creating cLookup";
                // All criteria go to the framework in one lookup. The list is then fetched with
                // the caller's sort order, or with none when SortCriteria is null.
                objOppLookup = ACTFM.Lookups.LookupOpportunitiesReplace(Criteria.ToArray());
                ErrorSpot = "Getting cList";
                if (SortCriteria is object)
                {
                    oppList = objOppLookup.GetOpportunities(SortCriteria);
                }
                else
                {
                    oppList = objOppLookup.GetOpportunities(null);
                }

                return oppList;
            }
            catch (Exception e)
            {
                // Rebuilds readable criteria text for the error. Each criterion is numbered by and
                // read at its own position in the input arrays, so a skipped field does not shift
                // the text.
                foreach (int i in CriteriaInput)
                    CriteriaText = Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject(Operators.ConcatenateObject(CriteriaText + "Criteria(" + i.ToString() + ") = New Criteria(" + JoiningOperator[i].ToString() + ", (" + LeftParens[i].ToString() + "), (" + RightParens[i].ToString() + "), " + FieldName[i] + ", " + SearchType[i].ToString() + ", ", FieldValue[i]), ")"), "\r\n"));
                // The error goes on to the caller with this text, so no message box stops a host
                // that runs with no one at the screen.
                throw new Exception("ACTGetContacts:  " + e.Message + "\r\nError occurred while " + ErrorSpot + "\r\n" + CriteriaText + "\r\nThere are " + Criteria.Count.ToString() + " criteria total.\r\n" + e.StackTrace, e);
            }

            return null;
        }

        /// <summary>
        /// Each row of the first table in the XML is one criterion, taken in row order. No sort
        /// order is passed on. The converted values written back by the criteria overload land in
        /// local arrays, so the caller does not see them.
        /// </summary>
        public OpportunityList ACTGetOpportunitiesXML(string TheXML)
        {
            var ds = new DataSet();
            ds.ReadXml(Parser.StringToStream(TheXML));
            // Only the first table is read. XML that yields no table makes this index throw.
            DataTable myDataTable = ds.Tables[0];
            int NumberOfRecords = myDataTable.Rows.Count;
            DataRow DR;
            int i;
            var FieldName = new string[NumberOfRecords];
            var SearchValue = new object[NumberOfRecords];
            var ThisJoin = new LogicalOperator[NumberOfRecords];
            var ThisOperator = new OperatorEnum[NumberOfRecords];
            var LeftParens = new byte[NumberOfRecords];
            var RightParens = new byte[NumberOfRecords];
            for (i = 0; i <= NumberOfRecords - 1; i++)
            {
                DR = myDataTable.Rows[i];
                // Columns are read by position: 0 holds the left parentheses, 2 the field name, 3
                // the operator text, 4 the value, 5 the right parentheses and 6 the join text.
                // Column 1 is not read.
                FieldName[i] = Conversions.ToString(DR[2]);
                SearchValue[i] = DR[4];
                // The switch compares case-sensitively. Any other text leaves the array's default
                // LogicalOperator value for that row.
                switch (Parser.GetString(DR[6]))
                {
                    case "And":
                        {
                            ThisJoin[i] = LogicalOperator.And;
                            break;
                        }

                    case "Or":
                        {
                            ThisJoin[i] = LogicalOperator.Or;
                            break;
                        }

                    case "End":
                        {
                            ThisJoin[i] = LogicalOperator.End;
                            break;
                        }
                }

                // Unknown operator text leaves the default OperatorEnum value. Some names are
                // accepted in two capitalizations, and "Not Equal To" maps to IsNot.
                switch (Parser.GetString(DR[3]))
                {
                    case "Between":
                        {
                            ThisOperator[i] = OperatorEnum.Between;
                            break;
                        }

                    case "Contains":
                        {
                            ThisOperator[i] = OperatorEnum.Contains;
                            break;
                        }

                    case "Contains Data":
                        {
                            ThisOperator[i] = OperatorEnum.ContainsData;
                            break;
                        }

                    case "Does Not Contain Data":
                        {
                            ThisOperator[i] = OperatorEnum.DoesNotContainData;
                            break;
                        }

                    case "Ends With":
                        {
                            ThisOperator[i] = OperatorEnum.EndsWith;
                            break;
                        }

                    case "Equal To":
                        {
                            ThisOperator[i] = OperatorEnum.EqualTo;
                            break;
                        }

                    case "Greater Than":
                        {
                            ThisOperator[i] = OperatorEnum.GreaterThan;
                            break;
                        }

                    case "Greater Than Or Equal To":
                    case "Greater Than or Equal To":
                        {
                            ThisOperator[i] = OperatorEnum.GreaterThanOrEqualTo;
                            break;
                        }

                    case "Less Than":
                        {
                            ThisOperator[i] = OperatorEnum.LessThan;
                            break;
                        }

                    case "Less Than Or Equal To":
                    case "Less Than or Equal To":
                        {
                            ThisOperator[i] = OperatorEnum.LessThanOrEqualTo;
                            break;
                        }

                    case "Not Equal To":
                        {
                            ThisOperator[i] = OperatorEnum.IsNot;
                            break;
                        }

                    case "On Or After":
                    case "On or After":
                        {
                            ThisOperator[i] = OperatorEnum.OnOrAfter;
                            break;
                        }

                    case "On Or Before":
                    case "On or Before":
                        {
                            ThisOperator[i] = OperatorEnum.OnOrBefore;
                            break;
                        }

                    case "Starts With":
                        {
                            ThisOperator[i] = OperatorEnum.StartsWith;
                            break;
                        }

                    case "Within Last":
                    case "Within Last [days]":
                        {
                            ThisOperator[i] = OperatorEnum.WithinLast;
                            break;
                        }

                    case "Within Next":
                    case "Within Next [days]":
                        {
                            ThisOperator[i] = OperatorEnum.IsWithinNext;
                            break;
                        }

                    case "Older Than":
                    case "Older Than [days]":
                        {
                            ThisOperator[i] = OperatorEnum.Older;
                            break;
                        }

                    case "After Next":
                    case "After Next [days]":
                        {
                            ThisOperator[i] = OperatorEnum.AfterNext;
                            break;
                        }

                    case "Month Equals":
                        {
                            ThisOperator[i] = OperatorEnum.MonthEquals;
                            break;
                        }

                    case "Day Equals":
                        {
                            ThisOperator[i] = OperatorEnum.DayEquals;
                            break;
                        }

                    case "Year Equals":
                        {
                            ThisOperator[i] = OperatorEnum.YearEquals;
                            break;
                        }
                }

                // The parenthesis count is the length of the cell's text, so "((" gives 2 and an
                // empty cell gives 0. Text longer than 255 characters makes ToByte throw.
                LeftParens[i] = Conversions.ToByte(Conversions.ToString(DR[0]).Length);
                RightParens[i] = Conversions.ToByte(Conversions.ToString(DR[5]).Length);
            }

            return ACTGetOpportunities(FieldName, SearchValue, ThisJoin, ThisOperator, LeftParens, RightParens);
        }

        /// <summary>
        /// Returns the ID of the user with this display name, or Guid.Empty when none matches.
        /// </summary>
        public Guid ACTGetRecordManagerID(string RecordManagerName)
        {
            int i;
            int loopTo;
            var ReturnValue = new Guid();
            // A name containing both "Current" and "User", as Parser.IsInStr tests them, returns
            // the signed-in user's ID before any name search.
            if (Parser.IsInStr(RecordManagerName, "Current") & Parser.IsInStr(RecordManagerName, "User"))
            {
                return ACTFM.CurrentUser.ID;
            }

            // The search compares display names exactly and stops at the first match. A null name
            // is compared as "".
            for (i = 0, loopTo = ACTFM.Users.Users.Length - 1; i <= loopTo; i++)
            {
                if ((ACTFM.Users.Users[i].DisplayName ?? "") == (RecordManagerName ?? ""))
                {
                    ReturnValue = ACTFM.Users.Users[i].ID;
                    break;
                }
            }

            return ReturnValue;
        }

        /// <summary>
        /// Each helper returns a new array of SortCriteria built from ACTGetDBFieldObject, which
        /// can be passed as SortCriteria to the criteria lookup overload. This one sorts on one
        /// field, ascending.
        /// </summary>
        public SortCriteria[] ACTGetSortCriteria(string FieldName, string EntityType)
        {
            var Sorts = new SortCriteria[1];
            Sorts[0] = new SortCriteria(ACTGetDBFieldObject(FieldName, EntityType), ListSortDirection.Ascending);
            return Sorts;
        }

        public SortCriteria[] ACTGetSortCriteriaDesc(string FieldName, string EntityType)
        {
            var Sorts = new SortCriteria[1];
            Sorts[0] = new SortCriteria(ACTGetDBFieldObject(FieldName, EntityType), ListSortDirection.Descending);
            return Sorts;
        }

        /// <summary>
        /// The array holds the fields in argument order, all ascending. Only the single-field
        /// helper has a descending form.
        /// </summary>
        public SortCriteria[] ACTGetSortCriteria(string FieldName1, string FieldName2, string EntityType)
        {
            var Sorts = new SortCriteria[2];
            var sListDirection = ListSortDirection.Ascending;
            Sorts[0] = new SortCriteria(ACTGetDBFieldObject(FieldName1, EntityType), sListDirection);
            Sorts[1] = new SortCriteria(ACTGetDBFieldObject(FieldName2, EntityType), sListDirection);
            return Sorts;
        }

        public SortCriteria[] ACTGetSortCriteria(string FieldName1, string FieldName2, string FieldName3, string EntityType)
        {
            var Sorts = new SortCriteria[3];
            var sListDirection = ListSortDirection.Ascending;
            Sorts[0] = new SortCriteria(ACTGetDBFieldObject(FieldName1, EntityType), sListDirection);
            Sorts[1] = new SortCriteria(ACTGetDBFieldObject(FieldName2, EntityType), sListDirection);
            Sorts[2] = new SortCriteria(ACTGetDBFieldObject(FieldName3, EntityType), sListDirection);
            return Sorts;
        }

        public SortCriteria[] ACTGetSortCriteria(string FieldName1, string FieldName2, string FieldName3, string FieldName4, string EntityType)
        {
            var Sorts = new SortCriteria[4];
            var sListDirection = ListSortDirection.Ascending;
            Sorts[0] = new SortCriteria(ACTGetDBFieldObject(FieldName1, EntityType), sListDirection);
            Sorts[1] = new SortCriteria(ACTGetDBFieldObject(FieldName2, EntityType), sListDirection);
            Sorts[2] = new SortCriteria(ACTGetDBFieldObject(FieldName3, EntityType), sListDirection);
            Sorts[3] = new SortCriteria(ACTGetDBFieldObject(FieldName4, EntityType), sListDirection);
            return Sorts;
        }

        /// <summary>
        /// These fields are static, so every ACTFMFunctions instance in the process shares one
        /// copy.
        /// </summary>
        private static string ConnStringDB = "";
        private static string ConnString = "";
        private static ArrayList AllCachedFields = new ArrayList();
    }

    /// <summary>
    /// Holds a field descriptor with its name, derived length and entity type. All four are set
    /// only by the constructor and exposed read-only.
    /// </summary>
    public class CachedField
    {
        private FieldDescriptor FieldRef;
        private string FieldName;
        private int FieldLength;
        private EntityType objEntityType;

        public CachedField(FieldDescriptor Field, EntityType EntityType)
        {
            FieldRef = Field;
            FieldName = Field.Name;
            // The length is half of GetSize, rounded with Math.Round's default to-even rule. A
            // size of 100 gives 50, 7 gives 4 (3.5 rounds up) and 5 gives 2 (2.5 rounds down).
            FieldLength = (int)Math.Round(Field.GetSize() / 2.0d);
            objEntityType = EntityType;
        }

        public FieldDescriptor Field
        {
            get
            {
                return FieldRef;
            }
        }

        public string Name
        {
            get
            {
                return FieldName;
            }
        }

        public int Length
        {
            get
            {
                return FieldLength;
            }
        }

        public EntityType EntityType
        {
            get
            {
                return objEntityType;
            }
        }
    }

    /// <summary>
    /// Holds a company's standard values as public strings, plus any number of extra name/value
    /// pairs kept in the parallel Fields and Values arrays.
    /// </summary>
    [Serializable]
    public class ACTCompany
    {
        public string Name;
        public string Phone;
        public string Fax;
        public string Website;
        public string Address1;
        public string Address2;
        public string Address3;
        public string City;
        public string State;
        public string Zip;
        public string Country;
        public string EditDate;
        public string CreateDate;
        public string[] Fields;
        public string[] Values;

        private ACTFMFunctions actfmFunctions;
            
        public ACTCompany(ActFramework ACTFM)
        {
            // Each company gets its own ACTFMFunctions built on the framework it is given.
            actfmFunctions = new ACTFMFunctions(ACTFM);
        }

        public void SetField(string FieldName, object FieldValue)
        {
            // Each call grows both arrays by one and appends, so Fields[k] pairs with Values[k]. A
            // repeated name is added again, not replaced. The first call creates both arrays from
            // null.
            Array.Resize(ref Fields, (Fields == null ? 0 : Fields.Length) + 1);
            Array.Resize(ref Values, (Values == null ? 0 : Values.Length) + 1);
            Fields[Fields.Length - 1] = FieldName;
            Values[Values.Length - 1] = Conversions.ToString(FieldValue);
        }

        public string GetField(string FieldName)
        {
            // Returns the value last stored under the name, the one ACTCreateCompany writes, or
            // null when the name is absent.
            int i = Array.LastIndexOf(Fields, FieldName);
            return i < 0 ? null : Values[i];
        }

        public int FieldCount()
        {
            // Fields is null until SetField is first called, so FieldCount and GetField need at
            // least one SetField call first. The count includes repeated names.
            return Fields.Length;
        }
    }
}
