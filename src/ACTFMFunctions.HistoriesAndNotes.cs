using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.IO;

using Act.Data;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.Histories;
using Act.Framework.Lookups;
using Act.Framework.Notes;
using Act.Framework.SupplementalFiles;
using Act.Shared.Collections;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;


namespace ACTFMFunctions
{
    public partial class ACTFMFunctions
    {
        // Create an Act Group with Provided Search Parameters

        /// <summary>
        /// ACTGetGroups accepts six or seven array parameters and builds an ACT! Framework
        /// Group List.
        /// The Group List is then returned as an ACT! Framework Group Array.
        /// 
        /// FieldName is an Array of Strings containing the name of field(s) to search
        /// FieldValue is an Array of Strings containing the value of the corresponding
        ///             field(s) to search
        /// JoiningOperator is an Array of Logical Operators containing the Operator that
        ///             appears between the Parenthesis (;, ), (, And, Or, LFT, RGT
        ///             A Right Parenthesis will also show the End
        /// SearchType is an Array of ACT Framework Operators used in the search.
        /// LeftParens is an Array of Integers containing the number of left parenthesis
        /// RightParens is an Array of Integers containing the number of Right Parenthesis
        /// The optional SortCriteria is used to sort the returned Groups.
        /// </summary>
        public GroupList ACTGetGroups(string[] FieldName, string[] FieldValue, LogicalOperator[] JoiningOperator,
            OperatorEnum[] SearchType, byte[] LeftParens, byte[] RightParens, SortCriteria[] SortCriteria = null)
        {
            GroupList mygroups;
            GroupLookup mylookup;
            CriteriaColumn mycolumn;
            // One criterion is built per field name. FieldValue, JoiningOperator, SearchType,
            // LeftParens and RightParens must all be at least this long, or indexing throws.
            Criteria[] mycriteria = new Criteria[FieldName.Length];

            {
                string myfield, mytable;
                int i = 0;
                int loopTo = FieldName.Length - 1;
                for (i = 0; i <= loopTo; i++)
                {
                    myfield = ACTGetDBFieldName(FieldName[i], "Group");
                    mytable = ACTGetDBTableName(FieldName[i], "Group");
                    mycolumn = ACTFM.Lookups.GetCriteriaColumn(mytable, myfield, true);
                    // An empty or null value cannot be compared, so it becomes a data-presence
                    // test. Every search type except flContainsData is treated as "does not
                    // contain data". The date value argument is only a filler for these operators.
                    if (string.IsNullOrEmpty(FieldValue[i]))
                    {
                        if (SearchType[i] != OperatorEnum.flContainsData)
                        {
                            mycriteria[i] = new Criteria(JoiningOperator[i], LeftParens[i], RightParens[i], mycolumn, OperatorEnum.flDoesNotContainData, ValueEnum.flCurrentDate);
                        }
                        else
                        {
                            mycriteria[i] = new Criteria(JoiningOperator[i], LeftParens[i], RightParens[i], mycolumn, OperatorEnum.flContainsData, ValueEnum.flCurrentDate);
                        }
                    }
                    else
                    {
                        // -1 marks "column length unknown". In that case the value is passed
                        // through untruncated.
                        int columnLength = -1;
                        // A column without a readable length throws here. The catch leaves columnLength at
                        // -1 instead of failing the whole lookup.
                        try
                        {
                            if (mycolumn.Column.Length > 0)
                            {
                                columnLength = mycolumn.Column.Length;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        if (columnLength > -1)
                        {
                            // The value is cut to the column width so it can never be longer than
                            // the field. For example, with a column length of 10, "Springfield
                            // Ohio" becomes "Springfie" plus the 10th character, which is the
                            // first 10 characters. Strings.Mid is 1-based.
                            mycriteria[i] = new Criteria(JoiningOperator[i], LeftParens[i], RightParens[i], mycolumn, SearchType[i], Strings.Mid(FieldValue[i], 1, columnLength));
                        }
                        else
                        {
                            mycriteria[i] = new Criteria(JoiningOperator[i], LeftParens[i], RightParens[i], mycolumn, SearchType[i], FieldValue[i]);
                        }
                    }
                }
            }
            // The lookup replaces any earlier result set, so only the criteria built above decide
            // the groups returned.
            mylookup = ACTFM.Lookups.LookupGroupsReplace(mycriteria);
            if (SortCriteria != null)
            {
                mygroups = mylookup.GetGroups(SortCriteria);
            }
            else
            {
                mygroups = mylookup.GetGroups(null);
            }
            return mygroups;
        }

        /// <summary>
        /// ACTGetGroupsXML accepts a ACT! Framework XML string and builds an
        /// Act Framework Group List Array
        /// The Group List is then returned as an ACT! Framework GroupList
        /// 
        /// The XMLString should be pulled from a query created using ACT!'s
        /// Advanced Lookup Tool to export a query
        /// </summary>
        public GroupList ACTGetGroupsXML(string TheXML)
        {
            DataSet ds = new DataSet();
            // Only the first table of the exported query is read, so each row of that table is one
            // criterion, in order.
            ds.ReadXml(Parser.StringToStream(TheXML));
            DataTable dt = ds.Tables[0];
            int rwc = dt.Rows.Count;
            DataRow dr;
            int i;

            string[] FieldName = new string[rwc];
            string[] FieldValue = new string[rwc];
            LogicalOperator[] JoiningOperator = new LogicalOperator[rwc];
            OperatorEnum[] SearchType = new OperatorEnum[rwc];
            byte[] LeftParens = new byte[rwc];
            byte[] RightParens = new byte[rwc];


            {
                // The columns are read by position: 0 is the left parentheses, 2 the field name, 3
                // the operator text, 4 the value, 5 the right parentheses and 6 the joining word.
                int loopTo = rwc - 1;
                for (i = 0; i <= loopTo; i++)
                {
                    dr = dt.Rows[i];
                    FieldName[i] = Parser.GetString(dr[2]);
                    FieldValue[i] = Parser.GetString(dr[4]);
                    // Text matching none of these cases leaves the element at the enum's default
                    // value.
                    switch (Parser.GetString(dr[6]))
                    {
                        case "And":
                            {
                                JoiningOperator[i] = LogicalOperator.flAnd;
                                break;
                            }

                        case "Or":
                            {
                                JoiningOperator[i] = LogicalOperator.flOr;
                                break;
                            }

                        case "End":
                            {
                                JoiningOperator[i] = LogicalOperator.flEnd;
                                break;
                            }
                    }

                    // Several cases list two spellings because the exported operator text may
                    // capitalise "or" either way, or add a "[days]" suffix. Both forms map to the
                    // same operator. Unmatched text leaves the default enum value.
                    switch (Parser.GetString(dr[3]))
                    {
                        case "Between":
                            {
                                SearchType[i] = OperatorEnum.flIsBetween;
                                break;
                            }

                        case "Contains":
                            {
                                SearchType[i] = OperatorEnum.flContains;
                                break;
                            }

                        case "Contains Data":
                            {
                                SearchType[i] = OperatorEnum.flContainsData;
                                break;
                            }

                        case "Does Not Contain Data":
                            {
                                SearchType[i] = OperatorEnum.flDoesNotContainData;
                                break;
                            }

                        case "Ends With":
                            {
                                SearchType[i] = OperatorEnum.flEndsWith;
                                break;
                            }

                        case "Equal To":
                            {
                                SearchType[i] = OperatorEnum.flEquals;
                                break;
                            }

                        case "Greater Than":
                            {
                                SearchType[i] = OperatorEnum.flIsGreaterThan;
                                break;
                            }

                        case "Greater Than Or Equal To":
                        case "Greater Than or Equal To":
                            {
                                SearchType[i] = OperatorEnum.flIsGreaterThanOrEqualTo;
                                break;
                            }

                        case "Less Than":
                            {
                                SearchType[i] = OperatorEnum.flIsLessThan;
                                break;
                            }

                        case "Less Than Or Equal To":
                        case "Less Than or Equal To":
                            {
                                SearchType[i] = OperatorEnum.flIsLessThanOrEqualTo;
                                break;
                            }

                        case "Not Equal To":
                            {
                                SearchType[i] = OperatorEnum.flIsNotEqualTo;
                                break;
                            }

                        case "On Or After":
                        case "On or After":
                            {
                                SearchType[i] = OperatorEnum.flIsOnOrAfter;
                                break;
                            }

                        case "On Or Before":
                        case "On or Before":
                            {
                                SearchType[i] = OperatorEnum.flIsOnOrBefore;
                                break;
                            }

                        case "Starts With":
                            {
                                SearchType[i] = OperatorEnum.flStartsWith;
                                break;
                            }

                        case "Within Last":
                        case "Within Last [days]":
                            {
                                SearchType[i] = OperatorEnum.flXDaysBackward;
                                break;
                            }

                        case "Within Next":
                        case "Within Next [days]":
                            {
                                SearchType[i] = OperatorEnum.flXDaysForward;
                                break;
                            }

                        case "Older Than":
                        case "Older Than [days]":
                            {
                                SearchType[i] = OperatorEnum.flIsMoreThanXDaysBack;
                                break;
                            }

                        case "After Next":
                        case "After Next [days]":
                            {
                                SearchType[i] = OperatorEnum.flIsMoreThanXDaysForward;
                                break;
                            }

                        case "Month Equals":
                            {
                                SearchType[i] = OperatorEnum.flIsMonth;
                                break;
                            }

                        case "Day Equals":
                            {
                                SearchType[i] = OperatorEnum.flIsDay;
                                break;
                            }

                        case "Year Equals":
                            {
                                SearchType[i] = OperatorEnum.flIsYear;
                                break;
                            }
                    }

                    // The parenthesis columns hold the parenthesis characters themselves, so the
                    // count is the string length. For example, "((" gives 2 and ")" gives 1.
                    // Conversions.ToByte throws when a length is over 255.
                    LeftParens[i] = Conversions.ToByte(Parser.GetString(dr[0]).Length);
                    RightParens[i] = Conversions.ToByte(Parser.GetString(dr[5]).Length);
                }
            }

            {
                // No sort criteria are passed, so the groups come back in the order the lookup
                // returns them.
                return ACTGetGroups(FieldName, FieldValue, JoiningOperator, SearchType, LeftParens, RightParens, null);
            }
        }

        /// <summary>
        /// Create an ACT! History
        /// 
        /// Contact - Contact Object to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regards field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Deatils Field of History Detail
        /// 
        /// </summary>
        /// 
        public bool ACTCreateHistory(Contact Contact, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
        DateTime EndDateTime, string Details)
        {
            History HistoryCreated = null;
            // Nothing here catches exceptions, so a failure in CreateHistory or Update reaches the
            // caller. The method only ever returns true.
            HistoryCreated = ACTFM.Histories.CreateHistory(Contact, Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details);
            // The history is only stored once Update is called. Without it, the created object is
            // discarded.
            HistoryCreated.Update();
            return true;
        }

        /// <summary>
        /// Create an ACT! History
        /// 
        /// Group - Group Object to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regarding field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Deatils Field of History Detail
        /// 
        /// </summary>
        /// 
        public bool ACTCreateHistory(Group Group, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
        DateTime EndDateTime, string Details)
        {
            History HistoryCreated = null;
            // The group is wrapped in a one-item GroupList. The current user is passed as the
            // owner.
            HistoryCreated = ACTFM.Histories.CreateHistory(ACTFM.Groups.GetGroupAsGroupList(Group), Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details, default(Attachment), ACTFM.CurrentUser.ID);
            HistoryCreated.Update();
            return true;
        }

        /// <summary>
        /// Create an ACT! History
        /// 
        /// Contacts - List of Contacts to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regarding field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Deatils Field of History Detail
        /// 
        /// ComList - Comany/Organization List to attach to History - OPTIONAL
        /// 
        /// Glist - Group List to attach to History - OPTIONAL
        /// 
        /// </summary>
        /// 
        public bool ACTCreateHistory(ContactList Contacts, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
            DateTime EndDateTime, string Details, CompanyList ComList = null, GroupList GList = null)
        {
            try
            {
                History HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details);

                // Null and empty lists are both skipped, so the history keeps whatever company and
                // group links CreateHistory gave it.
                if (!object.ReferenceEquals(ComList, null) && ComList.Count > 0)
                {
                    HistoryCreated.CompanyList = ComList;
                }
                if (!object.ReferenceEquals(GList, null) && GList.Count > 0)
                {
                    HistoryCreated.GroupList = GList;
                }
                HistoryCreated.Update();
                HistoryCreated = null;
                return true;
            }
            catch (Exception)
            {
                // Any failure, including a null Contacts list or a failed Update, is reported as
                // false instead of being thrown.
                return false;
            }
        }

        /// <summary>
        /// Create an ACT! History
        /// 
        /// Contacts - List of Contacts to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regarding field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Deatils Field of History Detail
        /// 
        /// The CurrentUser is the RecordManager/Owner of the History.
        /// 
        /// ComList - Comany/Organization List to attach to History
        /// 
        /// Glist - Group List to attach to History
        /// 
        /// Olist - Opportunity List to attach to History
        /// 
        /// </summary>
        public bool ACTCreateHistory(ContactList Contacts, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
            DateTime EndDateTime, string Details,
            CompanyList ComList, GroupList GList, OpportunityList OList)
        {
            try
            {
                History HistoryCreated = null;
                try
                {
                    // The first attempt links every list in one call, with the current user as
                    // both creator and manager. If it throws, HistoryCreated stays null and the
                    // step-by-step path below runs instead.
                    HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, GList, ComList, OList, Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details, default(Attachment), ACTFM.CurrentUser.ID, ACTFM.CurrentUser.ID);
                }
                catch (Exception)
                {
                }
                if (object.ReferenceEquals(HistoryCreated, null))
                {
                    // When no contacts are supplied, the history is filed against the current
                    // user's own contact record, because this CreateHistory overload needs a
                    // contact list.
                    if (!object.ReferenceEquals(Contacts, null))
                    {
                        HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details);
                    }
                    else
                    {
                        Contacts = ACTFM.Contacts.GetContactsByID(null, new Guid[] { ACTFM.CurrentUser.MyRecord });
                        HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details);
                    }

                    // These assignments only run on the fallback path. After a successful combined
                    // call, the lists are already linked.
                    if (!object.ReferenceEquals(ComList, null) && ComList.Count > 0)
                    {
                        HistoryCreated.CompanyList = ComList;
                    }
                    if (!object.ReferenceEquals(GList, null) && GList.Count > 0)
                    {
                        HistoryCreated.GroupList = GList;
                    }
                    if (!object.ReferenceEquals(OList, null) && OList.Count > 0)
                    {
                        HistoryCreated.OpportunityList = OList;
                    }
                }
                // If both attempts returned nothing, HistoryCreated is still null here. The
                // resulting exception is caught below and returns false.
                HistoryCreated.Update();
                HistoryCreated = null;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Create an ACT! History and Return it's ID when Complete
        /// 
        /// Contacts - List of Contacts to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regarding field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Deatils Field of History Detail
        /// 
        /// ComList - Comany/Organization List to attach to History - OPTIONAL
        /// 
        /// Glist - Group List to attach to History - OPTIONAL
        /// 
        /// </summary>
        public Guid ACTCreateHistoryReturnID(ContactList Contacts, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
            DateTime EndDateTime, string Details, CompanyList ComList = null, GroupList GList = null)
        {
            try
            {
                History HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details);

                if (!object.ReferenceEquals(ComList, null) && ComList.Count > 0)
                {
                    HistoryCreated.CompanyList = ComList;
                }
                if (!object.ReferenceEquals(GList, null) && GList.Count > 0)
                {
                    HistoryCreated.GroupList = GList;
                }
                HistoryCreated.Update();
                // On any failure Guid.Empty is returned, so callers must test for it instead of
                // catching an exception.
                return HistoryCreated.ID;
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Create an ACT! History
        /// 
        /// Contacts - List of Contacts to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regarding field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Deatils Field of History Detail
        /// 
        /// RecordManagerID - GUID of User RecorManager/Owner of the History
        /// 
        /// </summary>
        public bool ACTCreateHistory(ContactList Contacts, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
            DateTime EndDateTime, string Details, Guid RecordManagerID)
        {
            try
            {
                History HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details);
                // The owner is set after creation because this CreateHistory overload has no owner
                // argument. It must come before Update to be saved.
                HistoryCreated.ManageUserID = RecordManagerID;

                HistoryCreated.Update();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Create an ACT! History
        /// 
        /// Contacts - List of Contacts to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regarding field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Details Field of History Detail
        /// 
        /// RecordManagerID - GUID of User Record Manager/Owner of the History
        /// 
        /// IsPrivate - True or False for Private DEtail
        /// 
        /// </summary>
        public bool ACTCreateHistory(ContactList Contacts, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
            DateTime EndDateTime, string Details, Guid RecordManagerID, bool IsPrivate)
        {
            try
            {
                History HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details);
                HistoryCreated.ManageUserID = RecordManagerID;
                // IsPrivate is set on the object because the CreateHistory call always passes
                // false for privacy.
                HistoryCreated.IsPrivate = IsPrivate;
                HistoryCreated.Update();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Create an ACT! History
        /// 
        /// Contacts - List of Contacts to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regarding field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Details Field of History Detail
        /// 
        /// RecordManagerID - GUID of User Record Manager/Owner of the History
        /// 
        /// IsPrivate - True or False for Private DEtail
        /// 
        /// CompanyList - CompanyList to be attached to the History
        /// 
        /// </summary>
        public bool ACTCreateHistory(ContactList Contacts, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
            DateTime EndDateTime, string Details, Guid RecordManagerID, bool IsPrivate, CompanyList CompanyList)
        {
            // There is no try here, so failures are thrown to the caller. The company list is
            // assigned even when null or empty.
            History HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details);
            HistoryCreated.ManageUserID = RecordManagerID;
            HistoryCreated.IsPrivate = IsPrivate;
            HistoryCreated.CompanyList = CompanyList;
            HistoryCreated.Update();
            return true;
        }

        /// <summary>
        /// Create an ACT! History
        /// 
        /// Contacts - List of Contacts to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regarding field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Deatils Field of History Detail
        /// 
        /// RecordManagerID - GUID of User RecorManager/Owner of the History
        /// 
        /// IsPrivate - True or False for Private Detail
        /// 
        /// GroupList - GroupList to be attached to the History
        /// </summary>
        public bool ACTCreateHistory(ContactList Contacts, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
            DateTime EndDateTime, string Details, Guid RecordManagerID, bool IsPrivate, GroupList GroupList)
        {
            // There is no try here, so failures are thrown to the caller. The group list is
            // assigned even when null or empty.
            History HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, false, StartDateTime, EndDateTime, Regarding, Details);
            HistoryCreated.ManageUserID = RecordManagerID;
            HistoryCreated.IsPrivate = IsPrivate;
            HistoryCreated.GroupList = GroupList;
            HistoryCreated.Update();
            return true;
        }

        /// <summary>
        /// Create an ACT! History and attach a File
        /// 
        /// Contacts - List of Contacts to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regarding field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Deatils Field of History Detail
        /// 
        /// RecordManagerID - GUID of User RecorManager/Owner of the History
        /// 
        /// GroupList - Groups to be attached to this History
        /// 
        /// CompanyList - Companies to be attached to this History
        /// 
        /// AttachmentPath - Path of the file that should be attached to the History - OPTIONAL
        /// 
        /// AttachmentExists - If the attachment Path is a file on disk that should be attached
        /// 
        /// </summary>
        public bool ACTCreateHistory(ContactList Contacts, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
            DateTime EndDateTime, string Details, Guid RecordManagerID, bool IsPrivate, GroupList GroupList,
            CompanyList CompanyList, string AttachmentPath, bool AttachmentExists)
        {
            try
            {
                Attachment Attachment = null;
                string FilePath = "";
                // A null AttachmentPath throws here, and the outer catch turns that into false. A
                // file is only attached when a path is given and AttachmentExists is true.
                if (AttachmentPath.Length > 0)
                {
                    if (AttachmentExists)
                    {
                        Attachment = ACTFM.SupplementalFileManager.CreateAttachment(AttachmentMate.miHistories, AttachmentPath, Parser.JustTheFilename(AttachmentPath), false);
                    }
                }

                // Here privacy goes through the CreateHistory argument, not a later property set.
                // The attachment is null when no file was attached.
                History HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment);
                HistoryCreated.ManageUserID = RecordManagerID;

                // Unlike the overloads above, an empty non-null list is still assigned here. Only
                // null is skipped.
                if (!object.ReferenceEquals(GroupList, null))
                {
                    HistoryCreated.GroupList = GroupList;
                }

                if (!object.ReferenceEquals(CompanyList, null))
                {
                    HistoryCreated.CompanyList = CompanyList;
                }

                HistoryCreated.Update();

                HistoryCreated = null;
                try
                {
                    // The file is only touched when FilePath is longer than 3 characters. Errors
                    // while deleting are ignored, so the history still counts as created.
                    if (FilePath.Length > 3)
                    {
                        if (File.Exists(FilePath))
                        {
                            File.Delete(FilePath);
                        }
                    }
                }
                catch (Exception)
                {
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Create an ACT! History
        /// 
        /// Contacts - List of Contacts to attach to History
        /// 
        /// HistoryType - ACT Frarmework History Type, i.e. a Call, Meeting, Note, etc.
        /// 
        /// Regarding - String of text to place in Regarding field of History Detail
        /// 
        /// StartDateTime - Starting Date Time of History Call or Meeting
        /// 
        /// EndDateTime - Ending Date Time of History Call or Meeting
        /// 
        /// Details - Text to place in Deatils Field of History Detail
        /// 
        /// RecordManagerID - GUID of User RecorManager/Owner of the History
        /// 
        /// GroupList - Groups to be attached to this History
        /// 
        /// CompanyList - Companies to be attached to this History
        /// 
        /// OpportunityList - Opportunities to be attached to this History
        /// 
        /// AttachmentPath - Path of the file that should be attached to the History - OPTIONAL
        /// 
        /// AttachmentExists - If the attachment Path is a file on disk that should be attached
        /// 
        /// </summary>
        public bool ACTCreateHistory(ContactList Contacts, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
            DateTime EndDateTime, string Details, Guid RecordManagerID, bool IsPrivate, GroupList GroupList,
            CompanyList CompanyList, OpportunityList OpportunityList, string AttachmentPath, bool AttachmentExists)
        {
            try
            {
                Attachment Attachment = null;
                string FilePath = "";
                // linkedInOneCall is true only when the single call that links contacts, groups,
                // companies, opportunities and owner returned without throwing. It tells the end
                // of the method not to apply those links a second time.
                bool linkedInOneCall = false;
                if (AttachmentPath.Length > 0)
                {
                    if (AttachmentExists)
                    {
                        Attachment = ACTFM.SupplementalFileManager.CreateAttachment(AttachmentMate.miHistories, AttachmentPath, Parser.JustTheFilename(AttachmentPath), false);
                    }
                }

                History HistoryCreated = null;

                // The attempts run in a fixed order: contacts with all lists, then contacts alone,
                // then lists with no contacts, then the record manager's own contact. Each later
                // step only runs while HistoryCreated is still null.
                if (!object.ReferenceEquals(Contacts, null) && Contacts.Count > 0)
                {
                    try
                    {
                        HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, GroupList, CompanyList, OpportunityList, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment, RecordManagerID, RecordManagerID);
                        linkedInOneCall = true;
                    }
                    catch (Exception)
                    {

                    }

                    if (object.ReferenceEquals(HistoryCreated, null))
                    {
                        // This overload takes no lists or owner. Those are applied in the block at
                        // the end, because linkedInOneCall is still false here.
                        HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment);
                    }
                }

                // This step is reached with no usable contacts. It only runs when at least one of
                // the three lists is non-null.
                if (object.ReferenceEquals(HistoryCreated, null) && !(object.ReferenceEquals(CompanyList, null) && object.ReferenceEquals(GroupList, null) && object.ReferenceEquals(OpportunityList, null)))
                {
                    // linkedItemCount adds up the items in all three lists. Reading Count on a null list
                    // throws, and the empty catch counts that list as 0. For example, a null
                    // company list, 2 groups and 1 opportunity give 3.
                    int linkedItemCount = 0;               
                    try { linkedItemCount += CompanyList.Count; }
                    catch (Exception) { }
                    try { linkedItemCount += GroupList.Count; }
                    catch (Exception) { }
                    try { linkedItemCount += OpportunityList.Count; }
                    catch (Exception) { }
                    if (linkedItemCount>0)
                    {
                        try
                        {
                            HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, GroupList, CompanyList, OpportunityList, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment, RecordManagerID, RecordManagerID);
                            linkedInOneCall = true;
                        }
                        catch (Exception)
                        {

                        }
                        if (object.ReferenceEquals(HistoryCreated, null))
                        {
                            // As a last resort, a bare history is built and its fields are set one
                            // by one. It has no contacts, so the lists assigned at the end are its
                            // only links.
                            HistoryCreated = ACTFM.Histories.CreateHistory();
                            HistoryCreated.CreateUserID = RecordManagerID;
                            HistoryCreated.HistoryType = HistoryType;
                            HistoryCreated.IsPrivate = IsPrivate;
                            HistoryCreated.StartTime = StartDateTime;
                            HistoryCreated.EndTime = EndDateTime;
                            HistoryCreated.Regarding = Regarding;
                            HistoryCreated.Details = Details;
                            HistoryCreated.Attachment = Attachment;
                        }
                    }
                }
                // When nothing else worked, the history is filed against the record manager's own
                // contact record. GetUser must find RecordManagerID, or the exception is caught
                // and the result is false.
                if (object.ReferenceEquals(HistoryCreated, null))
                {
                    Contacts = ACTFM.Contacts.GetContactsByID(null, new Guid[] { ACTFM.Users.GetUser(RecordManagerID).MyRecord });
                    if (Contacts.Count > 0)
                    {
                        try
                        {
                            HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, GroupList, CompanyList, OpportunityList, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment, RecordManagerID, RecordManagerID);
                            linkedInOneCall = true;
                        }
                        catch (Exception)
                        {

                        }
                        if (object.ReferenceEquals(HistoryCreated, null))
                        {
                            HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment);
                        }
                    }
                }

                // The owner and non-empty lists are applied only when the combined call did not
                // already set them. Empty or null lists are left off.
                if (!object.ReferenceEquals(HistoryCreated, null) && !linkedInOneCall)
                {                   
                    HistoryCreated.ManageUserID = RecordManagerID;

                    if (!object.ReferenceEquals(GroupList, null))
                    {
                        if (GroupList.Count > 0)
                        {
                            HistoryCreated.GroupList = GroupList;
                        }
                    }

                    if (!object.ReferenceEquals(CompanyList, null))
                    {
                        if (CompanyList.Count > 0)
                        {
                            HistoryCreated.CompanyList = CompanyList;
                        }
                    }

                    if (!object.ReferenceEquals(OpportunityList, null))
                    {
                        if (OpportunityList.Count > 0)
                        {
                            HistoryCreated.OpportunityList = OpportunityList;
                        }
                    }
                    HistoryCreated.Update();

                    HistoryCreated = null;
                    try
                    {
                        if (FilePath.Length > 3)
                        {
                            if (File.Exists(FilePath))
                            {
                                File.Delete(FilePath);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    return true;
                }
                else if(linkedInOneCall)
                {
                    HistoryCreated.Update();
                    return true;
                }

                // false means no creation step produced a history, for example when the record
                // manager's contact list came back empty.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This follows the same fallback order as the overload above, but returns the history
        /// object, or null when none could be made. With ThrowError true, the caught exception is
        /// thrown again instead of returning null.
        /// </summary>
        public History ACTCreateHistoryReturnHistory(ContactList Contacts, HistoryType HistoryType, string Regarding, DateTime StartDateTime,
            DateTime EndDateTime, string Details, Guid RecordManagerID, bool IsPrivate, GroupList GroupList,
            CompanyList CompanyList, OpportunityList OpportunityList, string AttachmentPath, bool AttachmentExists,
            bool ThrowError = false)
        {
            try
            {
                Attachment Attachment = null;
                string FilePath = "";
                bool linkedInOneCall = false;
                if (AttachmentPath.Length > 0)
                {
                    if (AttachmentExists)
                    {
                        Attachment = ACTFM.SupplementalFileManager.CreateAttachment(AttachmentMate.miHistories, AttachmentPath, Parser.JustTheFilename(AttachmentPath), false);
                    }
                }
                
                History HistoryCreated=null; 
                
                if (!object.ReferenceEquals(Contacts,null) && Contacts.Count > 0)
                {                   
                        try
                        {
                            HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, GroupList, CompanyList, OpportunityList, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment, RecordManagerID, RecordManagerID);
                            // This is set only after the combined call returns, so a throwing call
                            // leaves it false.
                            linkedInOneCall = true;
                        }
                        catch (Exception)
                        {

                        }
                        
                        if (object.ReferenceEquals(HistoryCreated, null))
                        {
                            HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment);
                        }
                }

                // This step only runs with no usable contacts and at least one non-null list. Null
                // lists count as 0 items through the empty catches below.
                if (object.ReferenceEquals(HistoryCreated, null) && !(object.ReferenceEquals(CompanyList, null) && object.ReferenceEquals(GroupList, null) && object.ReferenceEquals(OpportunityList, null)))
                {
                    int linkedItemCount = 0;
                    try { linkedItemCount += CompanyList.Count; }
                    catch (Exception) { }
                    try { linkedItemCount += GroupList.Count; }
                    catch (Exception) { }
                    try { linkedItemCount += OpportunityList.Count; }
                    catch (Exception) { }
                    if (linkedItemCount > 0)
                    {
                        try
                        {
                            HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, GroupList, CompanyList, OpportunityList, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment, RecordManagerID, RecordManagerID);
                            linkedInOneCall = true;
                        }
                        catch (Exception)
                        {

                        }
                        if (object.ReferenceEquals(HistoryCreated, null))
                        {
                            HistoryCreated = ACTFM.Histories.CreateHistory();
                            HistoryCreated.CreateUserID = RecordManagerID;
                            HistoryCreated.HistoryType = HistoryType;
                            HistoryCreated.IsPrivate = IsPrivate;
                            HistoryCreated.StartTime = StartDateTime;
                            HistoryCreated.EndTime = EndDateTime;
                            HistoryCreated.Regarding = Regarding;
                            HistoryCreated.Details = Details;
                            HistoryCreated.Attachment = Attachment;
                        }
                    }
                }
                if (object.ReferenceEquals(HistoryCreated, null))
                {
                    Contacts = ACTFM.Contacts.GetContactsByID(null, new Guid[] { ACTFM.Users.GetUser(RecordManagerID).MyRecord });
                    if (Contacts.Count > 0)
                    {                       
                        try
                        {
                            HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, GroupList, CompanyList, OpportunityList, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment, RecordManagerID, RecordManagerID);
                            linkedInOneCall = true;
                        }
                        catch (Exception)
                        {

                        }
                        if (object.ReferenceEquals(HistoryCreated, null))
                        {
                            HistoryCreated = ACTFM.Histories.CreateHistory(Contacts, Guid.Empty, HistoryType, IsPrivate, StartDateTime, EndDateTime, Regarding, Details, Attachment);
                        }
                    }
                }

                // The owner and non-empty lists are applied only when no combined call succeeded.
                if (!object.ReferenceEquals(HistoryCreated, null) && !linkedInOneCall)
                {
                    HistoryCreated.ManageUserID = RecordManagerID;

                    if (!object.ReferenceEquals(GroupList, null))
                    {
                        if (GroupList.Count > 0)
                        {
                            HistoryCreated.GroupList = GroupList;
                        }
                    }

                    if (!object.ReferenceEquals(CompanyList, null))
                    {
                        if (CompanyList.Count > 0)
                        {
                            HistoryCreated.CompanyList = CompanyList;
                        }
                    }

                    if (!object.ReferenceEquals(OpportunityList, null))
                    {
                        if (OpportunityList.Count > 0)
                        {
                            HistoryCreated.OpportunityList = OpportunityList;
                        }
                    }
                    HistoryCreated.Update();

                    try
                    {
                        if (FilePath.Length > 3)
                        {
                            if (File.Exists(FilePath))
                            {
                                File.Delete(FilePath);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    return HistoryCreated;
                }
                else if (linkedInOneCall)
                {
                    // Here the history from the combined call is saved. An Update failure goes
                    // to the handler below, which returns null or throws as ThrowError says.
                    try
                    {
                        HistoryCreated.Update();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    return HistoryCreated;
                }

                // null means every creation step failed without throwing.
                return null;
            }
            catch (Exception ex)
            {
                // ThrowError picks the error contract: null for callers that test the result, or
                // the exception for callers that want the cause.
                if (!ThrowError)
                {
                    return null;
                }
                else
                {
                    throw ex;
                }
            }
        }

        public bool ACTCreateNote(Contact Contact, DateTime NoteDateTime, string NoteText, string AttachmentFilePath = "", string AttachmentFileDisplayName = "", bool PrivateNote = false)
        {
            Note NoteCreated;
            // A file is attached only when both the path and the display name are non-empty.
            // Otherwise a plain note is created on the single contact.
            if (!string.IsNullOrEmpty(AttachmentFilePath) & !string.IsNullOrEmpty(AttachmentFileDisplayName))
            {
                // The attachment is created with the contact mate, not the history mate used for
                // histories above.
                var Attachment = ACTFM.SupplementalFileManager.CreateAttachment(AttachmentMate.miContacts, AttachmentFilePath, AttachmentFileDisplayName, false);

                var myNoteType = new NoteType(SystemNoteType.flNotes);
                var contactManager = ACTFM.Contacts;

                // The attachment overload takes a contact list, so the single contact is wrapped
                // in one.
                NoteCreated = ACTFM.Notes.CreateNote(myNoteType, NoteText, NoteDateTime, PrivateNote, contactManager.GetContactAsContactList(Contact), Attachment);
            }
            else
            {
                var myNoteType = new NoteType(SystemNoteType.flNotes);
                NoteCreated = ACTFM.Notes.CreateNote(myNoteType, NoteText, NoteDateTime, PrivateNote, Contact);
            }
            // Nothing in this method catches exceptions, so failures reach the caller. True is
            // returned only after Update succeeds.
            NoteCreated.Update();
            return true;
        }

        public bool ACTCreateNote(ContactList Contacts, DateTime NoteDateTime, string NoteText, Guid RecordManagerID)
        {
            var myNoteType = new NoteType(SystemNoteType.flNotes);
            Note myNote = ACTFM.Notes.CreateNote(myNoteType, NoteText, NoteDateTime, false, Contacts);
            // The creator and manager are both set to RecordManagerID after creation, and must
            // come before Update to be saved.
            myNote.CreateUserID = RecordManagerID;
            myNote.ManageUserID = RecordManagerID;
            myNote.Update();
            return true;
        }

        public bool ACTCreateNote(ContactList Contacts, GroupList Groups, CompanyList Companies, DateTime NoteDateTime, string NoteText, Guid RecordManagerID)
        {
            var myNoteType = new NoteType(SystemNoteType.flNotes);
            Note myNote = ACTFM.Notes.CreateNote(myNoteType, NoteText, NoteDateTime, false, Contacts);
            myNote.CreateUserID = RecordManagerID;
            myNote.ManageUserID = RecordManagerID;
            // The lists are assigned as given, including null or empty ones.
            myNote.CompanyList = Companies;
            myNote.GroupList = Groups;
            myNote.Update();
            return true;
        }

        public bool ACTCreateNote(ContactList Contacts, GroupList Groups, CompanyList Companies, OpportunityList Opportunities, DateTime NoteDateTime, string NoteText, Guid RecordManagerID)
        {
            var myNoteType = new NoteType(SystemNoteType.flNotes);
            Note myNote;
            myNote = ACTFM.Notes.CreateNote(myNoteType, NoteText, NoteDateTime, false, Contacts);
            myNote.CreateUserID = RecordManagerID;
            myNote.ManageUserID = RecordManagerID;
            myNote.CompanyList = Companies;
            myNote.GroupList = Groups;
            //NOTE:  Currently there seems to be an issue adding Opportunities to a note.
            try
            {
                // A failure to link opportunities is swallowed so the note is still saved with its
                // other links.
                myNote.OpportunityList = Opportunities;
            }
            catch (Exception)
            {

            }

            myNote.Update();

            return true;
        }

        public bool ACTCreateNote(ContactList Contacts, GroupList Groups, CompanyList Companies, OpportunityList Opportunities, DateTime NoteDateTime, string NoteText, Guid RecordManagerID, bool IsPrivate)
        {
            var myNoteType = new NoteType(SystemNoteType.flNotes);
            Note myNote;
            // Privacy is passed as false at creation and set from IsPrivate below, before Update.
            myNote = ACTFM.Notes.CreateNote(myNoteType, NoteText, NoteDateTime, false, Contacts);
            myNote.CreateUserID = RecordManagerID;
            myNote.ManageUserID = RecordManagerID;
            myNote.CompanyList = Companies;
            myNote.GroupList = Groups;
            myNote.IsPrivate = IsPrivate;
            //NOTE:  Currently there seems to be an issue adding Opportunities to a note.
            try
            {
                // A failure to link opportunities is swallowed so the note is still saved, private
                // flag included.
                myNote.OpportunityList = Opportunities;
            }
            catch (Exception)
            {

            }

            myNote.Update();

            return true;
        }
    }
}
