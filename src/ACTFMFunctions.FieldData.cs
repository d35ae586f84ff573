/*
 * Reads field values of Act! entities (contacts, companies, groups, opportunities, activities,
 * notes, histories and products) and converts raw values to types matching a field descriptor. The
 * field list for one entity is cached in the shared AllFields array, in the dictAllFields
 * dictionary keyed by display name, and in the AllFieldsEntity name. The CheckField overloads
 * rebuild that cache, and GetDataNow calls the string overload whenever the entity changes before
 * it looks a field up. GetDataNow then resolves the field's physical table and column from the
 * database's system tables and reads the value with parameterized scalar queries built through
 * ExecuteScalar and QuoteIdentifier. When the query fails or finds nothing, it falls back to the
 * framework's field descriptor. GetDataAsTypeForField, GetACTEntityType and GetConnectionString
 * stand apart from that path and do not touch the field cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Act.Framework;
using System.Reflection;
using System.ComponentModel;
using Act.Framework.ComponentModel;
using Act.Framework.Database;
using Act.Framework.Entities;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Groups;
using Act.Framework.Activities;
using Act.Framework.Notes;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using System.Data.SqlClient;
using Keystroke.SQLFunctions;
using Act.Framework.SupplementalFiles;

namespace ACTFMFunctions
{
    /// <summary>
    /// The main dll class file
    /// </summary>
    public partial class ACTFMFunctions
    {
        /// <summary>
        /// Validates the entity for ACTFM. Returns True if the entity is found.
        /// </summary>
        /// <param name="entityName">The name of the entity.</param>
        /// <returns></returns>
        public bool CheckField(string entityName)
        {
            // Activities, histories, notes and products take their own field lists too. Any other
            // name has no field list, so it gets no fields rather than the earlier entity's.
            switch(entityName)
            {
                // Each listed entity name loads its list with the same arguments. The match is
                // exact and case-sensitive, so "Contact" in mixed case falls to the default and
                // yields an empty list.
                case "CONTACT":
                    AllFields = ACTGetFieldListAsActField("CONTACT", ReturnDataType.FieldObject, true, false);
                    break;
                case "COMPANY":
                    AllFields = ACTGetFieldListAsActField("COMPANY", ReturnDataType.FieldObject, true, false);
                    break;
                case "GROUP":
                    AllFields = ACTGetFieldListAsActField("GROUP", ReturnDataType.FieldObject, true, false);
                    break;
                case "OPPORTUNITY":
                    AllFields = ACTGetFieldListAsActField("OPPORTUNITY", ReturnDataType.FieldObject, true, false);
                    break;
                case "ACTIVITY":
                case "HISTORY":
                case "NOTE":
                case "PRODUCT":
                case "OPPORTUNITYPRODUCT":
                    AllFields = ACTGetFieldListAsActField(entityName, ReturnDataType.FieldObject, true, false);
                    break;
                default:
                    AllFields = new ACTField[0];
                    break;
            }
            // AllFieldsEntity records which entity the cache belongs to. GetDataNow and the
            // ACTField overload compare against it to decide whether to rebuild.
            AllFieldsEntity = entityName;

            // Fill the Dictionary
            dictAllFields = new Dictionary<string, ACTField>();
            foreach (ACTField Item in AllFields)
            {
                // DisplayName is the key, and the dictionary uses the default case-sensitive
                // comparison. Two fields named "Phone" keep only the first, while "Phone" and
                // "PHONE" are both kept.
                if (!dictAllFields.ContainsKey(Item.DisplayName))
                    dictAllFields.Add(Item.DisplayName, Item);
            }

            // An entity with no fields counts as found, and so does any unlisted name such as
            // "CUSTOMSUBENTITY", since its list is empty.
            if (AllFields.Length == 0)
                return true;

            // The loop body returns on its first pass, so the result is the FoundInDB flag of the
            // first field alone; later fields are never examined.
            int x = 0;
            while (x <= AllFields.Length - 1)
            {
                if (AllFields[x].FoundInDB)
                    return true;
                else
                    return false;
            }

            // (You shouldn't reach this path)
            return true;
        }

        /// <summary>
        /// Validates the entity for ACTFM. Returns True if the entity is found.
        /// </summary>
        /// <param name="afMyField">An ACTField object type.</param>
        /// <returns></returns>
        public bool CheckField(ACTField afMyField)
        {
            // Tells whether the field's requested name is among the cached display names,
            // reloading the cache first when needed. Unlike the string overload, it ignores
            // FoundInDB.
            bool bRetn;

            // Populate the AllFields variable if necessary, and again when the field asks for
            // another entity (a field taken from the list itself asks for none)
            if (AllFields == null || afMyField.RequestedObjectType != null && afMyField.RequestedObjectType != AllFieldsEntity)
            {
                // A null RequestedObjectType reaches this switch only when AllFields is still
                // null, because && binds tighter than ||. Switching on null lands in the default,
                // so the cache becomes empty, AllFieldsEntity becomes null and the lookup below
                // returns false.
                switch (afMyField.RequestedObjectType)
                {
                    case "CONTACT":
                        AllFields = ACTGetFieldListAsActField("CONTACT", ReturnDataType.FieldObject, true, false);
                        break;
                    case "COMPANY":
                        AllFields = ACTGetFieldListAsActField("COMPANY", ReturnDataType.FieldObject, true, false);
                        break;
                    case "GROUP":
                        AllFields = ACTGetFieldListAsActField("GROUP", ReturnDataType.FieldObject, true, false);
                        break;
                    case "OPPORTUNITY":
                        AllFields = ACTGetFieldListAsActField("OPPORTUNITY", ReturnDataType.FieldObject, true, false);
                        break;
                    case "ACTIVITY":
                    case "HISTORY":
                    case "NOTE":
                    case "PRODUCT":
                    case "OPPORTUNITYPRODUCT":
                        AllFields = ACTGetFieldListAsActField(afMyField.RequestedObjectType, ReturnDataType.FieldObject, true, false);
                        break;
                    default:
                        AllFields = new ACTField[0];
                        break;
                }
                // Storing the requested type stops a second call for the same entity from
                // reloading the list.
                AllFieldsEntity = afMyField.RequestedObjectType;

                // Fill the Dictionary
                dictAllFields = new Dictionary<string, ACTField>();
                // As in the string overload, duplicate display names keep the first field.
                foreach (ACTField Item in AllFields)
                {
                    if (!dictAllFields.ContainsKey(Item.DisplayName))
                        dictAllFields.Add(Item.DisplayName, Item);
                }
            }

            // A null RequestedName is filled from DisplayName on the object passed in, so a field
            // without a requested name is looked up by its own display name.
            if (afMyField.RequestedName == null)
            {
                afMyField.RequestedName = afMyField.DisplayName;
            }

            string LookupField = afMyField.RequestedName;

            // A request for "Zip Code" is matched against the display name "ZIP Code". GetField
            // applies the same mapping; every other name must match case exactly.
            if (LookupField == "Zip Code")
                LookupField = "ZIP Code";

            // Validate the field exists
            if (dictAllFields.ContainsKey(LookupField))
                bRetn = true;
            else
                bRetn = false;

            return bRetn;
        }

        /// <summary>
        /// Gets the specified field on all the entities.
        /// </summary>
        /// <param name="MyField">My field.</param>
        /// <returns></returns>
        private ACTField GetField(ACTField MyField)
        {
            // Searches the AllFields array rather than the dictionary, so with duplicate display
            // names it also returns the first match. A null AllFields or a null MyField throws
            // inside the try and yields null.
            try
            {
                var testValue = MyField.RequestedName;
                if (testValue == "Zip Code")
                    testValue = "ZIP Code";
                // Compares DisplayName with the requested name exactly, after the "Zip Code"
                // mapping; FirstOrDefault gives null when nothing matches.
                var fItem = AllFields.ToList().Where(x => x.DisplayName == testValue).FirstOrDefault();
                if (fItem != null)
                    return fItem;
                return null;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Removes the characters matched by the text filter from the input string.
        /// </summary>
        /// <param name="Input">The string to be stripped.</param>
        /// <returns></returns>
        public string JustText(string Input)
        {
            // A null input is replaced by the empty string before TextRegex runs on it. The result
            // is whatever remains after every match is replaced with nothing.
            if (Input == null)
                Input = "";

            Input = TextRegex.Replace(Input, "");

            return Input;
        }

        /// <summary>
        /// Runs a scalar query whose values are passed as the parameters @p0, @p1, ...
        /// </summary>
        /// <param name="Connection">The open connection.</param>
        /// <param name="Query">The query text.</param>
        /// <param name="Values">The parameter values.</param>
        /// <returns></returns>
        private static object ExecuteScalar(SqlConnection Connection, string Query, params object[] Values)
        {
            // The command is disposed on leaving the block, but the connection is left as it was;
            // callers open and close it themselves.
            using (var Command = new SqlCommand(Query, Connection))
            {
                // The i-th value binds to @p followed by i, so the query text must use @p0, @p1
                // and so on in the same order as the arguments. A null value is sent as
                // DBNull.Value so it binds as SQL NULL.
                for (int i = 0; i < Values.Length; i++)
                    Command.Parameters.AddWithValue("@p" + i, Values[i] ?? DBNull.Value);
                // Returns the first column of the first row, or null when the query returns no
                // rows.
                return Command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Encloses a table or column name in brackets.
        /// </summary>
        /// <param name="Name">The table or column name.</param>
        /// <returns></returns>
        private static string QuoteIdentifier(string Name)
        {
            // Each closing bracket is doubled so it stays inside the identifier: "A]B" becomes
            // "[A]]B]", and null becomes "[]".
            return "[" + (Name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Gets the data now.
        /// </summary>
        /// <param name="ACTObject">The act object.</param>
        /// <param name="FieldName">Name of the field.</param>
        /// <param name="Silent">if set to <c>true</c> [silent].</param>
        /// <param name="SkipID">if set to <c>true</c> [skip identifier].</param>
        /// <param name="ReturnString">if set to <c>true</c> [return string].</param>
        /// <returns></returns>
        public object GetDataNow(object ACTObject, string FieldName, bool Silent = false, bool SkipID = false, bool ReturnString = true)
        {
            // Returns one field's value for an Act! entity object, as display text when
            // ReturnString is true or as the raw value otherwise. IDs and the record manager are
            // read from the object itself; every other field comes from the database or the
            // framework descriptor.
            try
            {
                // The entity kind is the runtime class name in upper case; for example, a Contact
                // object gives "CONTACT". Every switch below and the cache rebuild key off this
                // string.
                var EntityType = ACTObject.GetType().Name.ToUpper();
                // The field dictionary is built on the first call, and again when the entity
                // differs from the one it was built for.
                if (dictAllFields == null || AllFieldsEntity != EntityType)
                    CheckField(EntityType);
                // With SkipID set, "ID" and names such as "CONTACTID" skip this shortcut and go
                // through the normal dictionary lookup instead.
                if (!SkipID)
                {
                    // ID
                    if (FieldName.ToUpper() == "ID" | FieldName.ToUpper() == EntityType + "ID")
                    {
                        // Both "ID" and the entity name plus "ID" match case-insensitively, e.g.
                        // "contactid" for a Contact. An unlisted entity returns Guid.Empty as
                        // text.
                        switch (EntityType)
                        {
                            case "CONTACT":
                                return ((Contact)ACTObject).ID.ToString();
                            case "COMPANY":
                                return ((Company)ACTObject).ID.ToString();
                            case "GROUP":
                                return ((Group)ACTObject).ID.ToString();
                            case "ACTIVITY":
                                return ((Activity)ACTObject).ActivityId.ToString();
                            case "NOTE":
                                return ((Note)ACTObject).ID.ToString();
                            case "HISTORY":
                                return ((History)ACTObject).ID.ToString();
                            case "OPPORTUNITY":
                                return ((Opportunity)ACTObject).ID.ToString();
                            case "PRODUCT":
                            case "OPPORTUNITYPRODUCT":
                                return ((OpportunityProduct)ACTObject).ID.ToString();
                            case "CUSTOMSUBENTITY":
                                return ((Act.Framework.CustomEntities.CustomSubEntity)ACTObject).ID.ToString();
                            default:
                                return Guid.Empty.ToString();
                        }
                    }
                }

                // Manage User ID
                if (FieldName.ToUpper() == "MANAGEUSERID")
                {
                    // The record manager is answered even when SkipID is set. Activities use
                    // OrganizeUserId, notes and histories use ManageUserID, and the other entities
                    // use RecordManagerID.
                    switch (EntityType)
                    {
                        case "CONTACT":
                            return ((Contact)ACTObject).RecordManagerID.ToString();
                        case "COMPANY":
                            return ((Company)ACTObject).RecordManagerID.ToString();
                        case "GROUP":
                            return ((Group)ACTObject).RecordManagerID.ToString();
                        case "ACTIVITY":
                            return ((Activity)ACTObject).OrganizeUserId.ToString();
                        case "NOTE":
                            return ((Note)ACTObject).ManageUserID.ToString();
                        case "HISTORY":
                            return ((History)ACTObject).ManageUserID.ToString();
                        case "OPPORTUNITY":
                            return ((Opportunity)ACTObject).RecordManagerID.ToString();
                        case "PRODUCT":
                        case "OPPORTUNITYPRODUCT":
                            return ((OpportunityProduct)ACTObject).RecordManagerID.ToString();
                        default:
                            return Guid.Empty.ToString();
                    }
                }

                // The lookup is by exact display name. For an entity whose field list is empty,
                // such as CUSTOMSUBENTITY, every name other than the shortcuts above ends here
                // with "" or null.
                if (!dictAllFields.ContainsKey(FieldName))
                {
                    if (ReturnString)
                        return "";
                    else
                        return null;
                }

                var MyField = dictAllFields[FieldName];

                // Normal ID
                string IDColumn = "";
                string IDValue = "";
                // IDColumn names the key column that each query below filters or joins on, and
                // IDValue is the record's ID as text. An unlisted entity gets the entity name plus
                // "ID" and Guid.Empty.
                switch (EntityType)
                {
                    case "CONTACT":
                        IDColumn = "CONTACTID";
                        IDValue = ((Contact)ACTObject).ID.ToString();
                        break;
                    case "COMPANY":
                        IDColumn = "COMPANYID";
                        IDValue = ((Company)ACTObject).ID.ToString();
                        break;
                    case "GROUP":
                        IDColumn = "GROUPID";
                        IDValue = ((Group)ACTObject).ID.ToString();
                        break;
                    case "ACTIVITY":
                        IDColumn = "ACTIVITYID";
                        IDValue = ((Activity)ACTObject).ActivityId.ToString();
                        break;
                    case "NOTE":
                        IDColumn = "NOTEID";
                        IDValue = ((Note)ACTObject).ID.ToString();
                        break;
                    case "HISTORY":
                        IDColumn = "HISTORYID";
                        IDValue = ((History)ACTObject).ID.ToString();
                        break;
                    case "OPPORTUNITY":
                        IDColumn = "OPPORTUNITYID";
                        IDValue = ((Opportunity)ACTObject).ID.ToString();
                        break;
                    case "PRODUCT":
                    case "OPPORTUNITYPRODUCT":
                        IDColumn = "PRODUCTID";
                        IDValue = ((OpportunityProduct)ACTObject).ID.ToString();
                        break;
                    default:
                        IDColumn = EntityType + "ID";
                        IDValue = Guid.Empty.ToString();
                        break;
                }

                // Validate the field exists
                if (CheckField(MyField))
                {
                    // The framework descriptor is fetched before the queries so it can serve as
                    // the fallback when they fail or return nothing.
                    var fdResults = ACTGetDBFieldObject(MyField.DisplayName, EntityType, false, false);

                    var TableName = "";
                    var ColumnName = "";
                    var TableID = "";
                    var ReferenceTableName = "";
                    var ReferenceColumnName = "";
                    var ReferenceTypeID = "";
                    var ReferenceTypeColumnName = "";
                    var JoinColumnName = "";

                    // A new SQLFunctions connection to the current database is built on each call
                    // and opened below only if it is not already open.
                    var KeystrokeSQLPassword = SQLFunctions.GetKeystrokeApplicationPass(ACTFM, "APPLICATION_KEY_PLACEHOLDER", "APPLICATION_SECRET_PLACEHOLDER");
                    var SqlDatabase = new SQLFunctions(ACTFM, ACTFM.CurrentDatabase, KeystrokeSQLPassword);
                    var SqlConn = SqlDatabase.sqlConnection;
                    object DBValue = null;

                    try
                    {
                        if (SqlConn.State != System.Data.ConnectionState.Open)
                            SqlConn.Open();

                        // The system tables map a display name to its physical table and column.
                        // The subquery limits the search to tables linked in
                        // TBL_SYSENTITY_SYSTABLE to the entity whose NAME equals EntityType, so
                        // the same display name on another entity is not picked up.
                        TableName = Parser.GetString(ExecuteScalar(SqlConn, "SELECT TABLENAME FROM TBL_SYSTABLE WHERE TABLEID IN (SELECT TABLEID FROM TBL_SYSCOLUMN WHERE DISPLAYNAME = @p0"
                        + " AND TABLEID IN (SELECT TABLEID FROM TBL_SYSENTITY_SYSTABLE INNER JOIN TBL_SYSENTITY ON "
                        + "TBL_SYSENTITY_SYSTABLE.ENTITYID = TBL_SYSENTITY.ENTITYID WHERE TBL_SYSENTITY.NAME = @p1))", MyField.DisplayName, EntityType));
                        ColumnName = Parser.GetString(ExecuteScalar(SqlConn, "SELECT COLUMNNAME FROM TBL_SYSCOLUMN WHERE DISPLAYNAME = @p0"
                            + " AND TABLEID IN (SELECT TABLEID FROM TBL_SYSENTITY_SYSTABLE INNER JOIN TBL_SYSENTITY ON TBL_SYSENTITY_SYSTABLE.ENTITYID = "
                            + "TBL_SYSENTITY.ENTITYID WHERE TBL_SYSENTITY.NAME = @p1)", MyField.DisplayName, EntityType));

                        // When the system tables give neither name, the descriptor's own TableName
                        // and ColumnName are used after stripping an upper-case "DBO." prefix and
                        // brackets; for example, "DBO.[TBL_A]" becomes "TBL_A".
                        if (TableName.Trim().Length == 0 && ColumnName.Trim().Length == 0
                            && Parser.GetString(MyField.TableName).Trim().Length > 0 && Parser.GetString(MyField.ColumnName).Trim().Length > 0)
                        {
                            TableName = MyField.TableName.Replace("DBO.", "").Replace("[", "").Replace("]", "");
                            ColumnName = MyField.ColumnName.Replace("[", "").Replace("]", "");
                        }

                        // TableID keys the remaining TBL_SYSCOLUMN lookups, which read this
                        // column's reference metadata.
                        TableID = Parser.GetString(ExecuteScalar(SqlConn, "SELECT TABLEID FROM TBL_SYSTABLE WHERE TABLENAME = @p0", TableName));
                        ReferenceTableName = Parser.GetString(ExecuteScalar(SqlConn, "SELECT REF_REALCOLUMN FROM TBL_SYSCOLUMN WHERE TABLEID = @p0"
                            + " AND COLUMNNAME = @p1", TableID, ColumnName));

                        // REF_REALCOLUMN is split at its first dot after dropping "dbo.":
                        // "dbo.TBL_A.COL_B" gives table "TBL_A" and column "COL_B". With no dot,
                        // InStr returns 0, so the column keeps the whole string and the table
                        // becomes empty.
                        ReferenceTableName = ReferenceTableName.Replace("dbo.", "");
                        ReferenceColumnName = Microsoft.VisualBasic.Strings.Mid(ReferenceTableName, Microsoft.VisualBasic.Strings.InStr(ReferenceTableName, ".") + 1, Microsoft.VisualBasic.Strings.Len(ReferenceTableName));
                        ReferenceTableName = Microsoft.VisualBasic.Strings.Mid(ReferenceTableName, 1, Microsoft.VisualBasic.Strings.InStr(ReferenceTableName, ".")).Replace(".", "");

                        ReferenceTypeID = Parser.GetString(ExecuteScalar(SqlConn, "SELECT REF_TYPEID FROM TBL_SYSCOLUMN WHERE TABLEID = @p0 AND COLUMNNAME = @p1", TableID, ColumnName));
                        ReferenceTypeColumnName = Parser.GetString(ExecuteScalar(SqlConn, "SELECT REF_TYPECOLUMN FROM TBL_SYSCOLUMN WHERE TABLEID = @p0 AND COLUMNNAME = @p1", TableID, ColumnName));
                        // The type column is stored with a "dbo.<reference table>." prefix, which
                        // is removed so it can be quoted as a bare column name; the join column
                        // below gets the same treatment.
                        ReferenceTypeColumnName = ReferenceTypeColumnName.Replace("dbo." + ReferenceTableName + ".", "");

                        JoinColumnName = Parser.GetString(ExecuteScalar(SqlConn, "SELECT REF_JOINCOLUMN FROM TBL_SYSCOLUMN WHERE TABLEID = @p0 AND COLUMNNAME = @p1", TableID, ColumnName));
                        JoinColumnName = JoinColumnName.Replace("dbo." + ReferenceTableName + ".", "");
                        // Without a join column, the reference is joined on the entity's own key
                        // column.
                        if (JoinColumnName.Trim().Length == 0)
                            JoinColumnName = IDColumn;

                        // Three query shapes follow. A reference with a type ID filters the
                        // reference table by the entity key and the type column. A reference into
                        // another table matches its join column. Otherwise, the column is read
                        // from the field's own table by the entity key.
                        if (ReferenceTypeID.Length > 0)
                            DBValue = ExecuteScalar(SqlConn, "SELECT " + QuoteIdentifier(ReferenceColumnName) + " FROM " + QuoteIdentifier(ReferenceTableName) + " WHERE " + QuoteIdentifier(IDColumn) + " = @p0"
                                + " AND " + QuoteIdentifier(ReferenceTypeColumnName) + " = @p1", IDValue, ReferenceTypeID);
                        else if (ReferenceTableName != TableName && ReferenceTableName.Length > 0)
                            DBValue = ExecuteScalar(SqlConn, "SELECT " + QuoteIdentifier(ReferenceColumnName) + " FROM " + QuoteIdentifier(ReferenceTableName) + " WHERE " + QuoteIdentifier(JoinColumnName) + " = @p0", IDValue);
                        else
                            DBValue = ExecuteScalar(SqlConn, "SELECT " + QuoteIdentifier(ColumnName) + " FROM " + QuoteIdentifier(TableName) + " WHERE " + QuoteIdentifier(IDColumn) + " = @p0", IDValue);

                        // Close and Dispose run only on success; the catch below disposes the
                        // connection on failure, so it is released on both paths.
                        SqlConn.Close();
                        SqlConn.Dispose();

                        // A database NULL becomes null so that the descriptor fallback below runs.
                        if (DBValue == DBNull.Value)
                            DBValue = null;
                    }
                    catch(Exception)
                    {
                        // Any failure in the SQL path, including a missing table or column, falls
                        // back to reading the value through the framework descriptor. Errors there
                        // are swallowed and leave null.
                        SqlConn.Dispose();
                        DBValue = null;
                        try
                        {
                            if (fdResults != null)
                                DBValue = fdResults.GetValue(ACTObject);
                        }
                        catch(Exception)
                        {
                            
                        }
                    }

                    // This is reached after a query that found no row or a NULL. On the catch path
                    // with a null result, the descriptor is asked a second time.
                    if (DBValue == null)
                    {
                        if (fdResults != null)
                        {
                            try
                            {
                                DBValue = fdResults.GetValue(ACTObject);
                            }
                            catch (Exception)
                            {
                                
                            }
                        }
                    }

                    object Sample = DBValue;
                    // For the object result, any field whose name contains "DATE" (case-insensitive)
                    // has an empty value replaced with 1/1/1900 midnight. The string result stays "".
                    if (!ReturnString && Sample != null && Microsoft.VisualBasic.Strings.InStr(FieldName.ToUpper(), "DATE") > 0)
                    {
                        // Only a non-null value whose Parser.GetString text is empty is replaced,
                        // such as an empty string in a "DueDate" field; a null value stays null.
                        if (string.IsNullOrEmpty(Parser.GetString(Sample)))
                            Sample = Microsoft.VisualBasic.CompilerServices.Conversions.ToDate("1/1/1900 12:00:00 AM");
                    }

                    if (ReturnString)
                    {
                        if (Sample != null)
                        {
                            // The field type is converted to a byte and cast to FieldDataType. For
                            // the date and time kinds, a value whose text is exactly "12:00:00 AM"
                            // is shown as empty; every other value is returned through ToString.
                            switch ((FieldDataType)Convert.ToByte(MyField.Field.ACTFieldType))
                            {
                                case FieldDataType.Date:
                                case FieldDataType.Datetime:
                                case FieldDataType.IndividualTime:
                                case FieldDataType.Time:
                                    {
                                        if (Sample.ToString() == "12:00:00 AM")
                                            return "";
                                        else
                                            return Sample.ToString();
                                    }
                                default:
                                    return Sample.ToString();
                            }
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        // The object result is the raw database or descriptor value, apart from
                        // the date default above.
                        return Sample;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // Errors anywhere above end in null for both string and object results. Silent
                // only decides whether a warning box with the exception text is shown first.
                if (!Silent)
                {
                    MessageBox.Show(String.Format("Error getting data:\r\n{0}", ex), "ACTFM Functions", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    return null;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the cached ConnString while ConnStringDB names the current database, with null
        /// and empty comparing equal. Otherwise, it reads the connection string out of private
        /// framework fields by reflection.
        /// </summary>
        public string GetConnectionString()
        {
            try
            {
                if ((ConnStringDB ?? "") != (ACTFM.CurrentDatabase ?? ""))
                {
                    // Scans the session manager's non-public instance fields. Finding any whose
                    // value is an Act.Data.CommandLoader only triggers the lookup below, which
                    // reads the string from a different object.
                    FieldInfo[] fldSessionManager = ACTFM.SessionManager.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
                    foreach (FieldInfo item in fldSessionManager)
                    {
                        if (item.GetValue(ACTFM.SessionManager).GetType().ToString() == "Act.Data.CommandLoader")
                        {
                            // The string comes from the private sfDB field of the personal
                            // supplemental file manager and from that object's commandLoader
                            // field, with "provider=Sql;" removed from it.
                            var SupplementalFilesPersonal = (Personal)ACTFM.SupplementalFileManager.Personal;
                            var SFDB = SupplementalFilesPersonal.GetType().GetField("sfDB", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(SupplementalFilesPersonal);
                            return ((Act.Data.CommandLoader)SFDB.GetType().GetField("commandLoader", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(SFDB)).ConnectionString.Replace("provider=Sql;", "");
                        }
                    }
                }
                else
                {
                    return ConnString;
                }
            }
            catch (Exception ex)
            {
                // Any reflection failure, such as a null field value or a missing private field,
                // shows the message and stack trace, then returns the empty string.
                Microsoft.VisualBasic.Interaction.MsgBox(ex.Message + "\r\n\r\n" + ex.StackTrace);
            }

            // This is also reached when no session manager field holds a CommandLoader.
            return "";
        }

        /// <summary>
        /// Gets the data as a specific type representing the field.
        /// </summary>
        /// <param name="Field">The field descriptor.</param>
        /// <param name="Data">The data to pull.</param>
        /// <returns></returns>
        public static object GetDataAsTypeForField(DBFieldDescriptor Field, object Data)
        {
            // Converts a raw value into the CLR type matching the descriptor's ACTFieldType,
            // returning null for empty input and for values that fail to convert. A first pass
            // screens empty and unparsable input; the switch below does the conversion.
            try
            {
                // For every type except Boolean and the three time kinds, null, DBNull and "" all
                // mean no value and return null.
                if (Field.ACTFieldType != FieldDataType.Boolean && Field.ACTFieldType != FieldDataType.Time && Field.ACTFieldType != FieldDataType.Datetime && Field.ACTFieldType != FieldDataType.IndividualTime)
                {
                    if (Data == null)
                        return null;
                    if (Data is DBNull)
                        return null;
                    if (Data is string && (string)Data == "")
                        return null;
                    if (Data is string && (string)Data == string.Empty)
                        return null;
                }
                else if (Field.ACTFieldType == FieldDataType.Time || Field.ACTFieldType == FieldDataType.Datetime || Field.ACTFieldType == FieldDataType.IndividualTime)
                {
                    // Time, Datetime and IndividualTime values that ToDate cannot parse, such as
                    // "abc", return null here instead of reaching the conversion.
                    try
                    {
                        Microsoft.VisualBasic.CompilerServices.Conversions.ToDate(Data);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                else if (Field.ACTFieldType == FieldDataType.Boolean)
                {
                    try
                    {
                        // Booleans go through Parser.GetBool. If that throws, the result is false,
                        // never null, so Boolean input never reaches the switch below.
                        return Parser.GetBool(Data);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                // Special for Opportunity
                else if (Field.ColumnName == "STATUSNUM" && Field.TableName == "TBL_OPPORTUNITY")
                {
                    if (Parser.IsInStr(Parser.GetString(Data), "Open"))
                        return OpportunityStatus.Open;
                    else if (Parser.IsInStr(Parser.GetString(Data), "Won"))
                        return OpportunityStatus.Won;
                    else if (Parser.IsInStr(Parser.GetString(Data), "Lost"))
                        return OpportunityStatus.Lost;
                    else if (Parser.IsInStr(Parser.GetString(Data), "Inactive"))
                        return OpportunityStatus.Inactive;
                }
                else
                {
                    if (Data == null)
                        return null;
                    if (Data is DBNull)
                        return null;
                    if (Data is string && (string)Data == "")
                        return null;
                    if (Data is string && (string)Data == string.Empty)
                        return null;
                }
            }
            catch (Exception)
            {
                
            }

            try
            {
                switch (Field.ACTFieldType)
                {
                    // A date on 1 January 1900 at any time of day, or in a year after 2200, counts
                    // as empty and returns null. For example, "1/1/1900 12:00:00 AM" gives null,
                    // as does any date in 2201.
                    case FieldDataType.Datetime:
                        {
                            var dtTemp = Microsoft.VisualBasic.CompilerServices.Conversions.ToDate(Data);

                            if (dtTemp.Day == 1 && dtTemp.Month == 1 && dtTemp.Year == 1900)
                                return null;
                            if (dtTemp.Year > 2200)
                                return null;

                            return Microsoft.VisualBasic.CompilerServices.Conversions.ToDate(Data);
                        }
                    // DoubleFloat values come back as strings on every path, including the
                    // stage-process view columns.
                    case FieldDataType.DoubleFloat:
                        {
                            try
                            {
                                if (Field.TableName == "VWT_OPPORTUNITY_STAGE_PROCESS")
                                {
                                    if (Field.ColumnName == "PROCESS")
                                        return Parser.GetString(Data);
                                    else if (Field.ColumnName == "STAGE")
                                        return Parser.GetString(Data);
                                }
                                return Parser.GetString(Data);
                            }
                            catch (Exception)
                            {
                                return Parser.GetString(Data);
                            }
                        }
                    // Currency becomes a decimal through the VB conversion; text that is not
                    // numeric throws, and the outer catch returns null.
                    case FieldDataType.Currency:
                        return Microsoft.VisualBasic.CompilerServices.Conversions.ToDecimal(Data);
                    // Time values get the same 1900 and 2200 screening as Datetime.
                    case FieldDataType.Time:
                        {
                            var dtTemp = Microsoft.VisualBasic.CompilerServices.Conversions.ToDate(Data);

                            if (dtTemp.Day == 1 && dtTemp.Month == 1 && dtTemp.Year == 1900)
                                return null;
                            if (dtTemp.Year > 2200)
                                return null;

                            return Microsoft.VisualBasic.CompilerServices.Conversions.ToDate(Data);
                        }
                    // IndividualTime values get the same 1900 and 2200 screening as Datetime.
                    case FieldDataType.IndividualTime:
                        {
                            var dtTemp = Microsoft.VisualBasic.CompilerServices.Conversions.ToDate(Data);

                            if (dtTemp.Day == 1 && dtTemp.Month == 1 && dtTemp.Year == 1900)
                                return null;
                            if (dtTemp.Year > 2200)
                                return null;

                            return Microsoft.VisualBasic.CompilerServices.Conversions.ToDate(Data);
                        }
                    // WholeNumber also becomes a decimal, not an integer; for example, "12" gives
                    // 12m.
                    case FieldDataType.WholeNumber:
                        return Microsoft.VisualBasic.CompilerServices.Conversions.ToDecimal(Data);
                    case FieldDataType.UnicodeVariableCharacter:
                        return Parser.GetString(Data);
                    case FieldDataType.Binary:
                        return Parser.GetString(Data);
                    // For the opportunity status column, the text is checked for Open, Won, Lost
                    // and Inactive in that order, so "Closed - Won" gives OpportunityStatus.Won.
                    // Text matching none falls to the break and returns null. Other enumerators
                    // become an integer.
                    case FieldDataType.Enumerator:
                        {
                            try
                            {
                                if (Field.ColumnName == "STATUSNUM" && Field.TableName == "TBL_OPPORTUNITY")
                                {
                                    if (Parser.IsInStr(Parser.GetString(Data), "Open"))
                                        return OpportunityStatus.Open;
                                    else if (Parser.IsInStr(Parser.GetString(Data), "Won"))
                                        return OpportunityStatus.Won;
                                    else if (Parser.IsInStr(Parser.GetString(Data), "Lost"))
                                        return OpportunityStatus.Lost;
                                    else if (Parser.IsInStr(Parser.GetString(Data), "Inactive"))
                                        return OpportunityStatus.Inactive;
                                }
                                else
                                {
                                    return Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(Data);
                                }
                            }
                            catch (Exception)
                            {
                                return Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(Data);
                            }
                        }
                        break;
                    case FieldDataType.UniqueRecordIdentifier:
                        return Parser.GetString(Data);
                    // Plain Date values are converted without the 1900 and 2200 screening that the
                    // time kinds get.
                    case FieldDataType.Date:
                        return Microsoft.VisualBasic.CompilerServices.Conversions.ToDate(Data);
                    case FieldDataType.Variable:
                        return Parser.GetString(Data);
                    case FieldDataType.Boolean:
                        return Parser.GetBool(Data);
                    // Any other field type is returned as a string.
                    default:
                        return Parser.GetString(Data);
                }
            }
            catch (Exception)
            {
                // Any conversion error in the switch returns null.
                return null;
            }

            return null;
        }

        /// <summary>
        /// Gets the ACT Entity's type for the given ACT version.
        /// </summary>
        /// <param name="EntityType">Type of the entity.</param>
        /// <returns></returns>
        private static int GetACTEntityType(EntityType EntityType)
        {
            // Maps the EntityType enum to a numeric entity code that depends on the major version
            // of the loaded framework assembly. Contact is 0 and Company is 1 in all versions.
            // Group is 3 and Opportunity is 2 up to version 8; from version 9, they are 2 and 3.
            // Unlisted types give 0, the same as Contact.
            int EntityTypeNum = 0;
            // The version is read from the assembly that defines ActFramework; for example, major
            // version 10 gives Group 2 and Opportunity 3.
            int MajorVersion = Assembly.GetAssembly(typeof(ActFramework)).GetName().Version.Major;
            switch (EntityType)
            {
                case global::ACTFMFunctions.EntityType.Company:
                    if (MajorVersion <= 8)
                        EntityTypeNum = 1;
                    else if (MajorVersion >= 9)
                        EntityTypeNum = 1;
                    break;
                case global::ACTFMFunctions.EntityType.Contact:
                    if (MajorVersion <= 8)
                        EntityTypeNum = 0;
                    else if (MajorVersion >= 9)
                        EntityTypeNum = 0;
                    break;
                case global::ACTFMFunctions.EntityType.Group:
                    if (MajorVersion <= 8)
                        EntityTypeNum = 3;
                    else if (MajorVersion >= 9)
                        EntityTypeNum = 2;
                    break;
                case global::ACTFMFunctions.EntityType.Opportunity:
                    if (MajorVersion <= 8)
                        EntityTypeNum = 2;
                    else if (MajorVersion >= 9)
                        EntityTypeNum = 3;
                    break;
                default:
                    break;
            }

            return EntityTypeNum;
        }
    }
}
