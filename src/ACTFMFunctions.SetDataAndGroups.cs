/*
 * Writes values onto records of the Act framework, and lists fields and creates or finds groups.
 * SetData resolves a field name to a field descriptor through ACTGetDBFieldObject, retrying with
 * looser settings and alternate spellings. It then sends some names to special handling: record
 * manager, create date and creator through direct SQL updates, name parts rebuilt from the
 * contact's full name, and opportunity process and stage through the stage manager. All other
 * names reach SetDataWithField with the descriptor cast to the record's type.
 * ACTGetFieldListAsActField turns a record type's descriptors into ACTField objects.
 * ACTCreateGroup shows the expected order of calls: create the group, set its fields through
 * SetData, then call Update once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Act.Data;
using Act.Framework;
using Act.Framework.ComponentModel;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Act.Shared.Collections;
using Keystroke.SQLFunctions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace ACTFMFunctions
{
    public partial class ACTFMFunctions
    {

        /// <summary>
        /// Returns nothing. When NoErrors is false, every failure inside the body comes out as one
        /// wrapped Exception whose text names the step that failed. When NoErrors is true, failures
        /// are dropped silently. ThrowException is only passed on to SetDataWithField. A null
        /// FieldName throws at the brace-stripping step and is handled like any other failure.
        /// </summary>
        public void SetData(object ACTObject, string FieldName, object Data, bool ExpandedSearch = false, bool NoErrors = false, bool ThrowException = false)
        {
            // Each stage overwrites this text before it starts work, so the catch at the end can
            // report where the failure happened.
            string ErrorStatus = "";
            try
            {
                ErrorStatus = "Getting the Object Type";
                string RecType = "";
                // Braces are removed so "{Zip}" and "Zip" resolve to the same descriptor. The
                // special-field checks below compare the original FieldName, so a braced special
                // name such as "{First Name}" goes to the generic descriptor path instead of its
                // own branch.
                string FieldNameC = FieldName.Replace("{", "").Replace("}", "");
                // The runtime class name in upper case drives both the descriptor lookups and the
                // final switch. For example, a Contact record gives "CONTACT".
                RecType = ACTObject.GetType().Name.ToUpper();

                // Get the field descriptor for the name
                DBFieldDescriptor ColumnDescriptor = this.ACTGetDBFieldObject(FieldNameC, RecType, false, false);
                // if it's still nothing, then check for products
                if (ColumnDescriptor == null)
                {
                    // Product records get a second lookup with the third flag set before the
                    // spelling swaps below are tried.
                    if (RecType == "OPPORTUNITYPRODUCT" || RecType == "OPPPRODUCT")
                    {
                        ColumnDescriptor = this.ACTGetDBFieldObject(FieldNameC, RecType, true, false);
                    }

                    // If we still don't have the field, do some special checks
                    if (FieldNameC.ToUpper() == "ZIP")
                    {
                        // "Zip" and "Zip Code" are swapped so either spelling finds whichever
                        // field exists. FieldNameC is overwritten here, so the later fallback
                        // lookups and the error text use the swapped name.
                        FieldNameC = "Zip Code";
                        ColumnDescriptor = this.ACTGetDBFieldObject(FieldNameC, RecType, true, false);
                    }
                    else if (FieldNameC.ToUpper() == "ZIP CODE")
                    {
                        FieldNameC = "Zip";
                        ColumnDescriptor = this.ACTGetDBFieldObject(FieldNameC, RecType, true, false);
                    }
                    else if (FieldNameC.ToUpper() == "ITEM NUMBER" || FieldNameC.ToUpper() == "ITEM #")
                    {
                        // "Item Number" and "Item #" both become "Item #" for the retry.
                        FieldNameC = "Item #";
                        ColumnDescriptor = this.ACTGetDBFieldObject(FieldNameC, RecType, true, false);
                    }


                }
                // if it's still nothing, then get the first one (allow for incorrectly used names)
                if (ColumnDescriptor == null)
                {
                    // This last lookup sets the fourth flag. It can return a field other than the
                    // one named, which is why the Record Creator guard further down exists.
                    ColumnDescriptor = this.ACTGetDBFieldObject(FieldNameC, RecType, false, true);
                }

                // Exit if the field requested is blank
                if (string.IsNullOrEmpty(FieldName.Trim()))
                {
                    // This check runs after the lookups, so a blank or whitespace-only name still
                    // costs the lookups and then returns without writing anything or raising an
                    // error.
                    return;
                }

                // Special names are matched case-insensitively through UCase. Every branch below
                // that handles a special field returns before the generic path, except the PROCESS
                // branch on older schemas.
                ErrorStatus = "Checking for special fields - fieldname: " + FieldName;
                // Special Functionality
                // Record Manager
                if (Strings.UCase(FieldName) == "RECORD MANAGER")
                {
                    // Data is converted to a string before it is handed to SetRecordManager.
                    this.SetRecordManager(ACTObject, Conversions.ToString(Data));
                    return;
                }

                // Create Date
                if (Strings.UCase(FieldName) == "CREATE DATE")
                {
                    // The create date is written with SQL on a connection built by SQLFunctions,
                    // not through the framework entity.
                    string ApplicationPassword = SQLFunctions.GetKeystrokeApplicationPass(this.ACTFM, "APPLICATION_KEY_PLACEHOLDER", "APPLICATION_SECRET_PLACEHOLDER");
                    SqlConnection sqlConnection = new SQLFunctions(ACTFM, ACTFM.CurrentDatabase, ApplicationPassword).sqlConnection;
                    try
                    {
                        // The connection is opened only if it is not already open. ChangeDatabase
                        // then makes sure the update targets the current database, and the finally
                        // block closes the connection on every exit from this block.
                        if (sqlConnection.State != ConnectionState.Open)
                        {
                            sqlConnection.Open();
                        }
                        sqlConnection.ChangeDatabase(ACTFM.CurrentDatabase);
                        // The type is matched by its full name string. Only Contact, Group,
                        // Company and Opportunity get an update. Any other record type writes
                        // nothing, yet the branch still returns and skips the generic path.
                        string type = ACTObject.GetType().ToString();
                        if (type == typeof(Contact).ToString())
                        {
                            SqlCommand sqlCommand = new SqlCommand("UPDATE TBL_CONTACT SET CREATEDATE = @CreateDate WHERE CONTACTID = @RecordID", sqlConnection);
                            // Parser.GDate converts Data to a date, and the value is sent as a
                            // parameter. The record key is the entity ID as a string.
                            sqlCommand.Parameters.AddWithValue("@CreateDate", Parser.GDate(Data));
                            sqlCommand.Parameters.AddWithValue("@RecordID", ((MutableEntity)ACTObject).ID.ToString());
                            sqlCommand.ExecuteNonQuery();
                            sqlCommand.Dispose();
                        }
                        else if (type == typeof(Act.Framework.Groups.Group).ToString())
                        {
                            SqlCommand sqlCommand2 = new SqlCommand("UPDATE TBL_GROUP SET CREATEDATE = @CreateDate WHERE GROUPID = @RecordID", sqlConnection);
                            sqlCommand2.Parameters.AddWithValue("@CreateDate", Parser.GDate(Data));
                            sqlCommand2.Parameters.AddWithValue("@RecordID", ((MutableEntity)ACTObject).ID.ToString());
                            sqlCommand2.ExecuteNonQuery();
                            sqlCommand2.Dispose();
                        }
                        else if (type == typeof(Company).ToString())
                        {
                            SqlCommand sqlCommand3 = new SqlCommand("UPDATE TBL_COMPANY SET CREATEDATE = @CreateDate WHERE COMPANYID = @RecordID", sqlConnection);
                            sqlCommand3.Parameters.AddWithValue("@CreateDate", Parser.GDate(Data));
                            sqlCommand3.Parameters.AddWithValue("@RecordID", ((MutableEntity)ACTObject).ID.ToString());
                            sqlCommand3.ExecuteNonQuery();
                            sqlCommand3.Dispose();
                        }
                        else if (type == typeof(Opportunity).ToString())
                        {
                            SqlCommand sqlCommand4 = new SqlCommand("UPDATE TBL_OPPORTUNITY SET CREATEDATE = @CreateDate WHERE OPPORTUNITYID = @RecordID", sqlConnection);
                            sqlCommand4.Parameters.AddWithValue("@CreateDate", Parser.GDate(Data));
                            sqlCommand4.Parameters.AddWithValue("@RecordID", ((MutableEntity)ACTObject).ID.ToString());
                            sqlCommand4.ExecuteNonQuery();
                            sqlCommand4.Dispose();
                        }
                        // This return sits inside try, so the finally block still closes the
                        // connection. An ExecuteNonQuery failure also passes through finally
                        // before it reaches the outer catch.
                        return;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
                // Record Creator
                if (Strings.UCase(FieldName) == "RECORD CREATOR")
                {
                    // The record creator uses the same connection setup as the create date: an
                    // application password from SQLFunctions, then an open only if needed, then
                    // ChangeDatabase.
                    string ApplicationPassword = SQLFunctions.GetKeystrokeApplicationPass(this.ACTFM, "APPLICATION_KEY_PLACEHOLDER", "APPLICATION_SECRET_PLACEHOLDER");
                    SqlConnection sqlConnection = new SQLFunctions(ACTFM, ACTFM.CurrentDatabase, ApplicationPassword).sqlConnection;
                    try
                    {
                        if (sqlConnection.State != ConnectionState.Open)
                        {
                            sqlConnection.Open();
                        }
                        sqlConnection.ChangeDatabase(ACTFM.CurrentDatabase);
                        // Get the name
                        DataTable dataTable = SqlGetDataTable(sqlConnection, "SELECT * FROM TBL_ACCESSOR WHERE NAME LIKE '%" + Parser.GetString(Data).Replace("'", "''") + "%'");
                        // The accessor is found by a substring match, and the first returned row
                        // wins. For example, Data "Admin" matches both "Admin" and
                        // "Administrator", and whichever row comes first is used. If there is no
                        // match, nothing is updated, but the branch still returns.
                        if (dataTable.Rows.Count > 0)
                        {
                            string type = ACTObject.GetType().ToString();
                            if (type == typeof(Contact).ToString())
                            {
                                SqlCommand sqlCommand = new SqlCommand("UPDATE TBL_CONTACT SET CREATEUSERID = @CreateUserID WHERE CONTACTID = @RecordID", sqlConnection);
                                // The ACCESSORID of the first row is stored upper-cased as the
                                // creator ID.
                                sqlCommand.Parameters.AddWithValue("@CreateUserID", dataTable.Rows[0]["ACCESSORID"].ToString().ToUpper());
                                sqlCommand.Parameters.AddWithValue("@RecordID", ((MutableEntity)ACTObject).ID.ToString());
                                sqlCommand.ExecuteNonQuery();
                                sqlCommand.Dispose();
                            }
                            else if (type == typeof(Act.Framework.Groups.Group).ToString())
                            {
                                SqlCommand sqlCommand2 = new SqlCommand("UPDATE TBL_GROUP SET CREATEUSERID = @CreateUserID WHERE GROUPID = @RecordID", sqlConnection);
                                sqlCommand2.Parameters.AddWithValue("@CreateUserID", dataTable.Rows[0]["ACCESSORID"].ToString().ToUpper());
                                sqlCommand2.Parameters.AddWithValue("@RecordID", ((MutableEntity)ACTObject).ID.ToString());
                                sqlCommand2.ExecuteNonQuery();
                                sqlCommand2.Dispose();
                            }
                            else if (type == typeof(Company).ToString())
                            {
                                SqlCommand sqlCommand3 = new SqlCommand("UPDATE TBL_COMPANY SET CREATEUSERID = @CreateUserID WHERE COMPANYID = @RecordID", sqlConnection);
                                sqlCommand3.Parameters.AddWithValue("@CreateUserID", dataTable.Rows[0]["ACCESSORID"].ToString().ToUpper());
                                sqlCommand3.Parameters.AddWithValue("@RecordID", ((MutableEntity)ACTObject).ID.ToString());
                                sqlCommand3.ExecuteNonQuery();
                                sqlCommand3.Dispose();
                            }
                            else if (type == typeof(Opportunity).ToString())
                            {
                                SqlCommand sqlCommand4 = new SqlCommand("UPDATE TBL_OPPORTUNITY SET CREATEUSERID = @CreateUserID WHERE OPPORTUNITYID = @RecordID", sqlConnection);
                                sqlCommand4.Parameters.AddWithValue("@CreateUserID", dataTable.Rows[0]["ACCESSORID"].ToString().ToUpper());
                                sqlCommand4.Parameters.AddWithValue("@RecordID", ((MutableEntity)ACTObject).ID.ToString());
                                sqlCommand4.ExecuteNonQuery();
                                sqlCommand4.Dispose();
                            }
                        }
                        // This return runs whether or not an accessor was found, so "Record
                        // Creator" never reaches the generic descriptor path.
                        return;
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }
                // Special Functionality for Contacts
                if (Strings.UCase(FieldName) == "FIRST NAME")
                {
                    // The record is cast to Contact, so a non-contact record throws an
                    // InvalidCastException, which the outer catch handles. The branch splits the
                    // current full name into a title prefix, a middle part and a suffix around the
                    // stored first and last names, puts the new first name in place, and rebuilds
                    // the full name.
                    Contact contactRecord = (Contact)ACTObject;
                    string OldFirstName = Parser.GetString(contactRecord.FirstName);
                    string OldLastName = Parser.GetString(contactRecord.LastName);
                    string OldMiddleName = "";
                    string LeftString = Parser.GetString(contactRecord.FullName);
                    string titlePrefix = "";
                    string nameSuffix = "";

                    if (OldFirstName.Length > 0)
                    {
                        try
                        {
                            // Postemp is the 1-based position just past the first case-insensitive
                            // match of the first name. For "Dr. John Q Smith Jr" with first name
                            // "John", InStr gives 5, plus a length of 4, so Postemp is 9. Mid(1,
                            // 9) is "Dr. John ", which trims to "Dr. John", and removing "John"
                            // leaves the prefix "Dr.".
                            int Postemp = Strings.InStr(LeftString, OldFirstName, CompareMethod.Text) + Strings.Len(OldFirstName);
                            try
                            {
                                titlePrefix = Strings.Mid(LeftString, 1, Postemp).Trim().Replace(OldFirstName, "").Trim();
                            }
                            catch (Exception)
                            {
                            }
                            // Everything after the first name stays for the next steps. In the
                            // example, Mid from position 10 gives "Q Smith Jr".
                            LeftString = Strings.Mid(LeftString, Postemp + 1);
                        }
                        catch (Exception)
                        {
                        }
                        // only where the first name stands as a word of its own, not inside the last name
                        LeftString = Regex.Replace(LeftString, "(?<!\\S)" + Regex.Escape(OldFirstName) + "(?!\\S)", "");
                    }
                    if (OldLastName.Length > 0)
                    {
                        try
                        {
                            // The suffix is the text after the last name plus one space. With "Q
                            // Smith Jr" and "Smith", InStr gives 3, and 3 + 5 + 1 = 9, so Mid from
                            // 9 gives "Jr". The next line keeps the first 2 characters, "Q ", as
                            // the middle candidate.
                            nameSuffix = Strings.Mid(LeftString, Strings.InStr(LeftString, OldLastName, CompareMethod.Text) + Strings.Len(OldLastName) + 1).Trim();
                            LeftString = Strings.Mid(LeftString, 1, Strings.InStr(LeftString, OldLastName, CompareMethod.Text) - 1);
                        }
                        catch (Exception)
                        {
                        }
                        // Any other copy of the last name is removed so it cannot end up in the
                        // middle name.
                        LeftString = LeftString.Replace(OldLastName, "");
                    }
                    // In the example, the middle name is now "Q".
                    OldMiddleName = LeftString.Trim();
                    try
                    {
                        // A leading copy of the first name is removed from the middle part. When
                        // the first name is empty, both sides are empty and Mid from 1 leaves the
                        // value unchanged.
                        if (Strings.Mid(OldMiddleName, 1, Strings.Len(OldFirstName)).ToUpper() == OldFirstName.ToUpper())
                        {
                            OldMiddleName = Strings.Mid(OldMiddleName, Strings.Len(OldFirstName) + 1);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    OldMiddleName = OldMiddleName.Trim();
                    try
                    {
                        // A trailing copy of the last name is removed. If the middle part is
                        // shorter than the last name, the start position is not positive, Mid
                        // throws, and the empty catch leaves the middle name unchanged.
                        if (Strings.Mid(OldMiddleName.Trim(), Strings.Len(OldMiddleName.Trim()) - Strings.Len(OldLastName.Trim()) + 1, Strings.Len(OldLastName.Trim())).ToUpper() == OldLastName.Trim().ToUpper())
                        {
                            OldMiddleName = Strings.Mid(OldMiddleName.Trim(), 1, Strings.Len(OldMiddleName.Trim()) - Strings.Len(OldLastName.Trim()));
                        }
                    }
                    catch (Exception)
                    {
                    }
                    OldMiddleName = OldMiddleName.Trim();

                    try
                    {
                        // Empty parts leave runs of spaces. Each Replace pass halves a run, so
                        // "John  Smith", with an empty prefix and middle, becomes "John Smith".
                        // With new first name "Jane", the example rebuilds as "Dr. Jane Q Smith
                        // Jr".
                        string fullName = (titlePrefix.Trim() + " " + Parser.GetString(Data).Trim() + " " + OldMiddleName.Trim() + " " + OldLastName.Trim() + " " + nameSuffix.Trim()).Trim().Replace("  ", " ").Replace("  ", " ").Replace("  ", " ").Replace("  ", " ");
                        contactRecord.FullName = fullName;
                        // SetNameParts receives the rebuilt full name together with the parts
                        // computed here, so the first, middle and last values match the new full
                        // name.
                        contactRecord.ContactFields.SetNameParts(fullName, Parser.GetString(Data).Trim(), OldMiddleName.Trim(), OldLastName.Trim());
                    }
                    catch (Exception)
                    {
                        // The rethrow goes to the outer catch. The error text there still names
                        // the special-field step.
                        throw;
                    }
                    return;
                }
                // "LAST NAME" and "SURNAME" share the same split as the first-name branch. The
                // difference is that the inputs are trimmed first and the new value goes in the
                // last-name position.
                if ((Strings.UCase(FieldName) == "LAST NAME" || Strings.UCase(FieldName) == "SURNAME"))
                {
                    Contact contactRecord = (Contact)ACTObject;
                    string OldFirstName = Parser.GetString(contactRecord.FirstName).Trim();
                    string OldMiddleName = "";
                    string OldLastName = Parser.GetString(contactRecord.LastName).Trim();
                    string LeftString = Parser.GetString(contactRecord.FullName).Trim();
                    string titlePrefix = "";
                    string nameSuffix = "";

                    if (OldFirstName.Length > 0)
                    {
                        try
                        {
                            int Postemp = Strings.InStr(LeftString, OldFirstName, CompareMethod.Text) + Strings.Len(OldFirstName);
                            try
                            {
                                titlePrefix = Strings.Mid(LeftString, 1, Postemp).Trim().Replace(OldFirstName, "").Trim();
                            }
                            catch (Exception)
                            {
                            }
                            LeftString = Strings.Mid(LeftString, Postemp + 1);
                        }
                        catch (Exception)
                        {
                        }
                        // only where the first name stands as a word of its own, not inside the last name
                        LeftString = Regex.Replace(LeftString, "(?<!\\S)" + Regex.Escape(OldFirstName) + "(?!\\S)", "");
                    }
                    if (OldLastName.Length > 0)
                    {
                        try
                        {
                            nameSuffix = Strings.Mid(LeftString, Strings.InStr(LeftString, OldLastName, CompareMethod.Text) + Strings.Len(OldLastName) + 1).Trim();
                            LeftString = Strings.Mid(LeftString, 1, Strings.InStr(LeftString, OldLastName, CompareMethod.Text) - 1);
                        }
                        catch (Exception)
                        {
                        }
                        LeftString = LeftString.Replace(OldLastName, "");
                    }
                    OldMiddleName = LeftString.Trim();
                    try
                    {
                        if (Strings.Mid(OldMiddleName, 1, Strings.Len(OldFirstName)).ToUpper() == OldFirstName.ToUpper())
                        {
                            OldMiddleName = Strings.Mid(OldMiddleName, Strings.Len(OldFirstName) + 1);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    OldMiddleName = OldMiddleName.Trim();
                    try
                    {
                        if (Strings.Mid(OldMiddleName.Trim(), Strings.Len(OldMiddleName.Trim()) - Strings.Len(OldLastName.Trim()) + 1, Strings.Len(OldLastName.Trim())).ToUpper() == OldLastName.Trim().ToUpper())
                        {
                            OldMiddleName = Strings.Mid(OldMiddleName.Trim(), 1, Strings.Len(OldMiddleName.Trim()) - Strings.Len(OldLastName.Trim()));
                        }
                    }
                    catch (Exception)
                    {
                    }
                    OldMiddleName = OldMiddleName.Trim();

                    try
                    {
                        // The old first and middle names are kept, Data becomes the last name, and
                        // the prefix and suffix found above are put back around them.
                        string fullName = (titlePrefix.Trim() + " " + OldFirstName.Trim() + " " + OldMiddleName.Trim() + " " + Parser.GetString(Data).Trim() + " " + nameSuffix.Trim()).Trim().Replace("  ", " ").Replace("  ", " ").Replace("  ", " ").Replace("  ", " ");
                        contactRecord.FullName = fullName;
                        contactRecord.ContactFields.SetNameParts(fullName, OldFirstName.Trim(), OldMiddleName.Trim(), Parser.GetString(Data).Trim());
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    return;
                }
                // Here the old middle name is not extracted at all. The new value replaces
                // whatever sat between the first and last names, while the prefix and suffix found
                // in the same way are kept.
                if (Strings.UCase(FieldName) == "MIDDLE NAME")
                {
                    Contact contactRecord = (Contact)ACTObject;
                    string OldFirstName = Parser.GetString(contactRecord.FirstName).Trim();
                    string NewMiddleName = "";
                    string OldLastName = Parser.GetString(contactRecord.LastName).Trim();

                    string LeftString = Parser.GetString(contactRecord.FullName).Trim();
                    string titlePrefix = "";
                    string nameSuffix = "";

                    if (OldFirstName.Length > 0)
                    {
                        try
                        {
                            int Postemp = Strings.InStr(LeftString, OldFirstName, CompareMethod.Text) + Strings.Len(OldFirstName);
                            try
                            {
                                titlePrefix = Strings.Mid(LeftString, 1, Postemp).Trim().Replace(OldFirstName, "").Trim();
                            }
                            catch (Exception)
                            {
                            }
                            LeftString = Strings.Mid(LeftString, Postemp + 1);
                        }
                        catch (Exception)
                        {
                        }
                        // only where the first name stands as a word of its own, not inside the last name
                        LeftString = Regex.Replace(LeftString, "(?<!\\S)" + Regex.Escape(OldFirstName) + "(?!\\S)", "");
                    }
                    if (OldLastName.Length > 0)
                    {
                        try
                        {
                            nameSuffix = Strings.Mid(LeftString, Strings.InStr(LeftString, OldLastName, CompareMethod.Text) + Strings.Len(OldLastName) + 1).Trim();
                            LeftString = Strings.Mid(LeftString, 1, Strings.InStr(LeftString, OldLastName, CompareMethod.Text) - 1);
                        }
                        catch (Exception)
                        {
                        }
                        LeftString = LeftString.Replace(OldLastName, "");
                    }
                    // An empty or whitespace Data gives an empty middle name, and the space
                    // collapsing below then joins the first and last names directly.
                    NewMiddleName = Parser.GetString(Data).Trim();
                    try
                    {
                        string fullName = (titlePrefix.Trim() + " " + OldFirstName.Trim() + " " + NewMiddleName.Trim() + " " + OldLastName.Trim() + " " + nameSuffix.Trim()).Trim().Replace("  ", " ").Replace("  ", " ").Replace("  ", " ").Replace("  ", " ");
                        contactRecord.FullName = fullName;
                        contactRecord.ContactFields.SetNameParts(fullName, OldFirstName.Trim(), NewMiddleName.Trim(), OldLastName.Trim());
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    return;
                }
                // Data replaces the whole full name, with no splitting of its parts.
                if (Strings.UCase(FieldName) == "CONTACT")
                {
                    ((Contact)ACTObject).FullName = Parser.GetString(Data);
                    return;
                }
                // The suffix is appended after a space and does not replace an existing one. For
                // example, "John Smith" with "Jr" gives "John Smith Jr", and a second call adds
                // "Jr" again.
                if (Strings.UCase(FieldName) == "NAME SUFFIX")
                {
                    ((Contact)ACTObject).FullName = Parser.GetString(((Contact)ACTObject).FullName) + " " + Parser.GetString(Data);
                    return;
                }
                // The prefix is prepended in the same way, in front of whatever the full name
                // already holds.
                if (Strings.UCase(FieldName) == "NAME PREFIX")
                {
                    ((Contact)ACTObject).FullName = Parser.GetString(Data) + " " + Parser.GetString(((Contact)ACTObject).FullName);
                    return;
                }
                // Special Functionality for Opportunities
                if (Strings.UCase(FieldName) == "PROCESS" & Parser.IsInStr(ACTObject.GetType().ToString(), "Opportunit"))
                {
                    // The new stage is the first stage of the active process whose name matches
                    // Data, ignoring case. The loop stops at the first match.
                    Stage newStage = null;
                    for (int i = 0; i <= ACTFM.StageManager.ActiveProcesses.Length - 1; i++)
                    {
                        if (ACTFM.StageManager.ActiveProcesses[i].Name.ToUpper() == Parser.GetString(Data).ToUpper())
                        {
                            newStage = ACTFM.StageManager.ActiveProcesses[i].Stages[0];
                            break;
                        }
                    }
                    // This class was only present in 12.x so if they are trying to run this against anything less it will fail.
                    Version version = new Version(this.ACTFM.ActDatabase.SchemaVersion);

                    // The stage is set only when the schema major version is 12 or higher, and
                    // nothing changes if no process matched. On lower schemas the branch does not
                    // return, so "PROCESS" goes on to the generic descriptor path. A schema string
                    // that Version cannot parse throws to the outer catch.
                    if (version.Major >= 12)
                    {
                        if (newStage != null)
                            ((Opportunity)ACTObject).Stage = newStage;
                        return;
                    }
                }
                // The stage is looked up only inside the opportunity's current process. If reading
                // the current process fails, curProcess stays empty, no process matches, and
                // nothing is set.
                if (Strings.UCase(FieldName) == "STAGE" & Parser.IsInStr(ACTObject.GetType().ToString(), "Opportunity"))
                {
                    Stage newStage = null;
                    string curProcess = "";
                    try
                    {
                        curProcess = ((Opportunity)ACTObject).Stage.Process.Name;
                    }
                    catch (Exception)
                    {
                    }
                    if (curProcess.Trim().Length == 0)
                    {
                        try
                        {
                            curProcess = ((Opportunity)ACTObject).Stage.Process.Name;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The break leaves only the inner loop. If two active processes share a name,
                    // a match in the later one replaces the earlier result.
                    for (int i = 0; i <= ACTFM.StageManager.ActiveProcesses.Length - 1; i++)
                    {
                        if (ACTFM.StageManager.ActiveProcesses[i].Name.ToUpper() == Parser.GetString(curProcess).ToUpper())
                        {
                            for (int j = 0; j <= ACTFM.StageManager.ActiveProcesses[i].Stages.Length - 1; j++)
                            {
                                if (ACTFM.StageManager.ActiveProcesses[i].Stages[j].Name.ToUpper() == Parser.GetString(Data).ToUpper())
                                {
                                    newStage = ACTFM.StageManager.ActiveProcesses[i].Stages[j];
                                    break;
                                }
                            }
                        }
                    }
                    // This class was only present in 12.x so if they are trying to run this against anything less it will fail.
                    Version version = new Version(this.ACTFM.ActDatabase.SchemaVersion);
                    // Unlike PROCESS, this branch always returns, even when no stage matched or
                    // the schema is older.
                    if (version.Major >= 12 && newStage != null)
                    {
                        ((Opportunity)ACTObject).Stage = newStage;
                    }
                    return;
                }
                // DBNull becomes an empty string only here, so the special branches above receive
                // Data unchanged.
                ErrorStatus = "Checking for null data";

                //Make sure we are not passed a null value
                if (Data is DBNull)
                    Data = "";

                ErrorStatus = "Getting the field object for field \"" + FieldNameC + "\".";

                //Throw for common incorrect field usages
                try
                {
                    // This guards against a lookup, such as the fallback lookup, that resolved to
                    // the Record Creator field under a different name. It opens a modal Yes/No
                    // box, and No stops without writing anything. The & is evaluated before the
                    // &&, so the box appears only when both name checks are true. Any exception
                    // here, including a null descriptor, is ignored.
                    if (ColumnDescriptor.DisplayName.ToString() == "Record Creator" & !(Strings.UCase(FieldNameC) == "RECORD CREATOR") && Interaction.MsgBox(FieldNameC + " appears to be an invalid field name.  Do you want to continue?", MsgBoxStyle.YesNo) == MsgBoxResult.No)
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }

                //Cast the field descriptor to it's appropriate type and call SetDataWithField
                ErrorStatus = "Getting the field reference and calling SetDataWithField";

                // Record types not listed here, such as activities, write nothing and raise no
                // error. Casting a null descriptor gives null, which triggers a retry with both
                // flags set.
                switch (RecType)
                {
                    case "CONTACT":
                        // A descriptor of another subtype makes this cast throw an
                        // InvalidCastException, which the outer catch reports with the step text
                        // set above.
                        ContactFieldDescriptor contactFD = (ContactFieldDescriptor)ColumnDescriptor;
                        if (contactFD == null)
                        {
                            contactFD = (ContactFieldDescriptor)this.ACTGetDBFieldObject(FieldNameC, RecType, true, true);
                        }
                        this.SetDataWithField(ACTObject, contactFD, ref Data, ThrowException);
                        break;
                    case "COMPANY":
                        CompanyFieldDescriptor compFD = (CompanyFieldDescriptor)ColumnDescriptor;
                        if (compFD == null)
                        {
                            compFD = (CompanyFieldDescriptor)this.ACTGetDBFieldObject(FieldNameC, RecType, true, true);
                        }
                        this.SetDataWithField(ACTObject, compFD, ref Data, ThrowException);
                        break;
                    case "GROUP":
                        GroupFieldDescriptor grpFD = (GroupFieldDescriptor)ColumnDescriptor;
                        if (grpFD == null)
                        {
                            grpFD = (GroupFieldDescriptor)this.ACTGetDBFieldObject(FieldNameC, RecType, true, true);
                        }
                        this.SetDataWithField(ACTObject, grpFD, ref Data, ThrowException);
                        break;
                    case "NOTE":
                        NoteFieldDescriptor noteFD = (NoteFieldDescriptor)ColumnDescriptor;
                        if (noteFD == null)
                        {
                            noteFD = (NoteFieldDescriptor)this.ACTGetDBFieldObject(FieldNameC, RecType, true, true);
                        }
                        this.SetDataWithField(ACTObject, noteFD, ref Data, ThrowException);
                        break;
                    case "HISTORY":
                        HistoryFieldDescriptor histFD = (HistoryFieldDescriptor)ColumnDescriptor;
                        if (histFD == null)
                        {
                            histFD = (HistoryFieldDescriptor)this.ACTGetDBFieldObject(FieldNameC, RecType, true, true);
                        }
                        this.SetDataWithField(ACTObject, histFD, ref Data, ThrowException);
                        break;
                    case "OPPORTUNITY":
                        MutableEntityFieldDescriptor Mefd = (MutableEntityFieldDescriptor)ColumnDescriptor;
                        if (Mefd == null)
                        {
                            Mefd = (MutableEntityFieldDescriptor)this.ACTGetDBFieldObject(FieldNameC, RecType, true, true);
                        }
                        this.SetDataWithField(ACTObject, Mefd, ref Data, ThrowException);
                        break;
                    // Products skip the typed cast and try up to three more lookups with both
                    // flags set, switching between the raw and the brace-stripped name. Each
                    // lookup is in its own try block, so one failed lookup does not stop the next.
                    case "PRODUCT":
                    case "OPPORTUNITYPRODUCT":
                        DBFieldDescriptor oppProdDB = null;
                        try
                        {
                            oppProdDB = ColumnDescriptor;
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            if (oppProdDB == null)
                                oppProdDB = this.ACTGetDBFieldObject(FieldName, RecType, true, true);
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            if (oppProdDB == null)
                                oppProdDB = this.ACTGetDBFieldObject(FieldNameC, RecType, true, true);
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            if (oppProdDB == null)
                                oppProdDB = this.ACTGetDBFieldObject(FieldName, RecType, true, true);
                        }
                        catch (Exception)
                        {
                        }
                        // If every lookup failed, oppProdDB is still null when it is passed here.
                        this.SetDataWithField(ACTObject, oppProdDB, ref Data, ThrowException);
                        break;
                    case "SECONDARYCONTACT":

                        // For secondary contacts, the retry uses the raw FieldName, braces
                        // included.
                        ContactFieldDescriptor secContactFD = (ContactFieldDescriptor)ColumnDescriptor;
                        if (secContactFD == null)
                        {
                            secContactFD = (ContactFieldDescriptor)this.ACTGetDBFieldObject(FieldName, RecType, true, true);
                        }
                        this.SetDataWithField(ACTObject, secContactFD, ref Data, ThrowException);
                        break;
                }
            }
            catch (Exception ex35)
            {
                // The new exception carries only the message and stack trace text of the original,
                // not the original as an inner exception.
                if (!NoErrors)
                {
                    throw new Exception("Error running SetData.  Error occurred while " + ErrorStatus + "\r\n" + ex35.Message + "\r\n\r\n" + ex35.StackTrace);
                }
            }
        }

        /// <summary>
        /// The record type name is matched case-insensitively to a descriptor array. Entries are
        /// produced only when ReturnData is FieldObject; any other value returns an empty array. An
        /// unknown type, or a lookup that failed and was ignored, also returns an empty array.
        /// </summary>
        public ACTField[] ACTGetFieldListAsActField(string RecordType, ReturnDataType ReturnData, bool OnlyVisible = true, bool NoSystem = false)
        {
            List<ACTField> output = new List<ACTField>();

            DBFieldDescriptor[] fieldlist = null;
            // Get all the fields and arrange them
            switch (Strings.UCase(RecordType))
            {
                case "CONTACT":
                    fieldlist = this.ACTFM.Contacts.GetContactFieldDescriptors();
                    break;
                case "GROUP":
                    fieldlist = this.ACTFM.Groups.GetGroupFieldDescriptors();
                    break;
                case "COMPANY":
                    fieldlist = this.ACTFM.Companies.GetCompanyFieldDescriptors();
                    break;
                case "OPPORTUNITY":
                    try
                    {
                        // The opportunity API is chosen by an updater version read from HKLM.
                        // Above major version 11, the generic EntityManager call is used. A
                        // missing or unparsable value makes Version throw, the catch ignores it,
                        // and the result is empty.
                        Version appliedVersion = new Version(Registry.GetRegistryHKLM("Software\\ACT\\ACT7Updater", "LastAppliedUpdateVersion", ""));
                        if (appliedVersion.Major > 11)
                        {
                            fieldlist = ((EntityManager)this.ACTFM.Opportunities).GetFieldDescriptors();
                        }
                        else
                        {
                            fieldlist = this.ACTFM.Opportunities.GetOpportunityFieldDescriptors();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "ACTIVITY":
                    fieldlist = this.ACTFM.Activities.GetFieldDescriptors();
                    break;
                case "HISTORY":
                    fieldlist = this.ACTFM.Histories.GetFieldDescriptors();
                    break;
                case "NOTE":
                    fieldlist = this.ACTFM.Notes.GetFieldDescriptors();
                    break;
                case "PRODUCT":
                case "OPPORTUNITYPRODUCT":
                    try
                    {
                        // The opportunity product manager is tried first.
                        // Products.GetFieldDescriptors is used only if the first call failed or
                        // returned null.
                        fieldlist = ((EntityManager)this.ACTFM.Products.OpportunityProductManager).GetFieldDescriptors();
                    }
                    catch (Exception)
                    {
                    }
                    if (fieldlist == null)
                    {
                        try
                        {
                            fieldlist = this.ACTFM.Products.GetFieldDescriptors();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
                case "SECONDARY CONTACT":
                    fieldlist = this.ACTFM.Contacts.GetSecondaryContactFieldDescriptors();
                    break;
            }


            // A null list is replaced by an empty array, so the loop simply yields no entries.
            foreach (DBFieldDescriptor field in fieldlist ?? new DBFieldDescriptor[0])
            {
                if (ReturnData == ReturnDataType.FieldObject)
                {
                    // Every descriptor is cast to MutableEntityFieldDescriptor. A descriptor of
                    // any other kind throws to the caller, because this method has no catch around
                    // the loop.
                    MutableEntityFieldDescriptor MEfield = (MutableEntityFieldDescriptor)field;
                    ACTField TempField = new ACTField();
                    TempField.AliasName = MEfield.Alias;
                    TempField.ColumnName = MEfield.ColumnName;
                    TempField.CriteriaColumn = null;
                    TempField.DisplayName = field.DisplayName;
                    TempField.Field = field;
                    // The request-related members stay empty or null because these entries come
                    // from the schema, not from a name lookup. FoundInDB is always true.
                    TempField.ID = "";
                    TempField.FoundInDB = true;
                    Act.Framework.Database.LengthAttribute LengthAtt = (Act.Framework.Database.LengthAttribute)field.Attributes[typeof(Act.Framework.Database.LengthAttribute)];
                    // The length comes from LengthAttribute, or 0 when the field has none.
                    TempField.Length = LengthAtt == null ? 0 : LengthAtt.Length;
                    TempField.RequestedName = null;
                    TempField.RequestedObjectType = null;
                    TempField.TableName = MEfield.TableName;

                    output.Add(TempField);
                }
            }

            return output.ToArray();
        }
        /// <summary>
        /// The group is created, then its Description is set, then each Fields[i] is paired with
        /// Values[i], so Values must have at least FieldCount() entries. SetData runs with NoErrors
        /// false, so any failure throws before Update and the changes are not saved.
        /// </summary>
        public Act.Framework.Groups.Group ACTCreateGroup(ACTGroup Group)
        {
            Act.Framework.Groups.Group TempGroup = this.ACTFM.Groups.CreateGroup();
            TempGroup.Name = Group.Name;
            this.SetData(TempGroup, "Description", Group.Description);

            if (Group.Fields != null)
            {
                for (int i = 0; i <= Group.FieldCount() - 1; i++)
                {
                    this.SetData(TempGroup, Group.Fields[i], Group.Values[i]);
                }
            }
            // Update is called once, after all fields are set.
            TempGroup.Update();

            return TempGroup;
        }
        /// <summary>
        /// The field name is resolved to its column and table for the Group record type before the
        /// criteria column is built.
        /// </summary>
        public GroupList ACTGetGroups(string FieldName, string FieldValue, OperatorEnum SearchType = OperatorEnum.IsEqual)
        {
            string FieldNameC = this.ACTGetDBFieldName(FieldName, "Group");
            string TableName = this.ACTGetDBTableName(FieldName, "Group");
            object SearchValue;
            // Blank and not-blank searches ignore FieldValue and search with ValueEnum.Empty
            // instead. Every other operator compares against FieldValue as given.
            if (SearchType == OperatorEnum.IsBlank | SearchType == OperatorEnum.IsNotBlank)
            {
                SearchValue = ValueEnum.Empty;
            }
            else
            {
                SearchValue = FieldValue;
            }
            CriteriaColumn field = this.ACTFM.Lookups.GetCriteriaColumn(TableName, FieldNameC, true);
            // The lookup result is turned into a GroupList through GetGroups with a null argument.
            return this.ACTFM.Lookups.LookupGroupsReplace(SearchValue, SearchType, field).GetGroups(null);
        }
    }
}
