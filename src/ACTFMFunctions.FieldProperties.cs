/*
 * Reads and writes field values and field settings of Act framework records through the ACTFM
 * object, and runs SQL queries beside it. SetDataWithField is the main write path. Blank strings
 * clear a field by its type, and other values go through GetDataAsTypeForField. Failed writes fall
 * back to truncating to the length CheckField and GetField report, to a numeric retry, or to a
 * temporary schema change through SetIsReadOnly. ACTGetUser resolves users from the AllUsers list
 * kept on the instance, and SetRecordManager builds on it. SqlGetDataTable retries a query up to
 * thirty times, and each static helper reads one setting from a field descriptor.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Act.Framework.Database;
using Act.Framework;
using Act.Framework.MutableEntities;
using Act.Framework.Users;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Act.Framework.Groups;
using System.Data;
using System.Data.SqlClient;

using System.Data.OleDb;

using System.ComponentModel;

using System.Threading;
using System.Collections.Generic;
using Microsoft.Win32;
using Act.Framework.ComponentModel;

namespace ACTFMFunctions
{
	public partial class ACTFMFunctions
	{
        /// <summary>
        /// Returns a field's length, or 0 when the field is not found or no length can be read.
        /// When the field collection for the record type loads, the length comes from the matching
        /// descriptor's GetSize, then from the system tables over SQL. When the collection fails to
        /// load, only contacts are handled, through their contact field descriptors and their
        /// length or string-size attributes. FieldName must not be null, because the name
        /// comparisons run outside any try.
        /// </summary>
        public int ACTGetFieldLength(string FieldName, EntityType TheEntityType)
        {
            //first we should get the entity
            GetACTEntityType(TheEntityType);


            // Bring back the appropriate field collection
            FieldDescriptor theField = null;
            // Contact, company, group, opportunity and product map to their record types. Any
            // other entity type keeps this contact default and so reads the contact fields.
            RecordType TheRecType = RecordType.Contact;

            switch (TheEntityType)
            {
                case (EntityType.Contact): TheRecType = RecordType.Contact;
                    break;
                case (EntityType.Company): TheRecType = RecordType.Company;
                    break;
                case (EntityType.Group): TheRecType = RecordType.Group;
                    break;
                case (EntityType.Opportunity): TheRecType = RecordType.Opportunity;
                    break;
                case (EntityType.Product): TheRecType = RecordType.Product;
                    break;
            }

            FieldDescriptorCollection colf = null;
            try
            {
                // A failure here is swallowed and leaves colf null. That sends control to the
                // contact-only branch at the end instead of raising an error.
                colf = ACTFM.Fields.GetFields(TheRecType, FieldDescriptorAccess.Read);
            }
            catch (Exception)
            {

            }
            if (colf != null)
            {

                // The descriptor's Name is compared case-insensitively, and the break makes the
                // first match win.
                for (int i = 0; i <= colf.Count - 1; i++)
                {
                    if (colf[i].Name.ToUpper() == FieldName.ToUpper())
                    {
                        theField = colf[i];
                        break;
                    }
                }
                if (theField != null)
                {
                    int theLength = 0;
                    // we have a field, get the length
                    try
                    {
                        // The size is halved and truncated toward zero, so a size of 100 gives 50
                        // and 101 also gives 50. If GetSize throws, theLength stays 0.
                        theLength = (int)(theField.GetSize() / 2d);
                    }
                    catch (Exception)
                    { }
                    // Only a zero length reaches the database. The query joins the column, table
                    // and entity system tables. It matches the entity's display name to the
                    // EntityType name, such as Contact, and the column's display name to
                    // FieldName.
                    if (theLength == 0)
                    {
                        SqlConnection conn = null;
                        try
                        {
                            // The connection is closed when every step succeeds, and disposed by
                            // the catch below when one throws.
                            conn = new SqlConnection(GetConnectionString());
                            conn.Open();
                            // An EntityType value with no enum name gives null here, which is sent
                            // as DBNull, and the equality test then matches no row.
                            string EntityName = Enum.GetName(typeof(EntityType), TheEntityType);

                            SqlCommand LengthCommand = new SqlCommand("SELECT LENGTH FROM TBL_SYSCOLUMN AS SC LEFT JOIN TBL_SYSTABLE AS ST ON SC.TABLEID = ST.TABLEID LEFT JOIN TBL_SYSENTITY_SYSTABLE AS SEST ON ST.TABLEID = SEST.TABLEID LEFT JOIN TBL_SYSENTITY AS SE ON SEST.ENTITYID = SE.ENTITYID WHERE SE.DISPLAYNAME = @TableName AND SC.DISPLAYNAME = @FieldName", conn);
                            // Both names go in as parameters rather than being joined into the
                            // query text.
                            LengthCommand.Parameters.AddWithValue("@TableName", (object)EntityName ?? DBNull.Value);
                            LengthCommand.Parameters.AddWithValue("@FieldName", FieldName);
                            // ExecuteScalar takes the first column of the first row. With no row
                            // it returns null, which Conversions.ToInteger turns into 0. A
                            // conversion or connection error lands in the catch and also leaves 0.
                            theLength = Conversions.ToInteger(LengthCommand.ExecuteScalar());
                            conn.Close();
                        }
                        catch (Exception)
                        {
                            // attempt to use the sys tables failed
                            if (conn != null)
                                conn.Dispose();
                        }
                    }
                    // This is the GetSize length when it is non-zero, else the SQL length, else 0.
                    return theLength;

                }
                else
                {
                    // no field found
                    return 0;
                }

            }
            else
            {
                // we're working with a contact
                if (TheEntityType == EntityType.Contact)
                {
                    // Get the information through the contact field descriptor
                    Act.Framework.Contacts.ContactFieldDescriptor TheField = null;

                    // The loop has no break, so when several descriptors share a display name the
                    // last one wins.
                    Act.Framework.Contacts.ContactFieldDescriptor[] cd = ACTFM.Contacts.GetContactFieldDescriptors();
                    for (int j = 0; j <= cd.Length - 1; j++)
                    {

                        if (cd[j].DisplayName.ToUpper() == FieldName.ToUpper())
                        {
                            TheField = cd[j];
                        }
                    }
                    // try this for column name
                    if (TheField == null)
                    {
                        // Column names are tried only when no display name matched.
                        for (int j = 0; j <= cd.Length - 1; j++)
                        {
                            if (cd[j].ColumnName.ToUpper() == FieldName.ToUpper())
                            {
                                TheField = cd[j];
                            }
                        }
                    }
                    if (TheField != null)
                    {
                        int theLength = 0;
                        // we have a field, get the length
                        // try 1: find the length attribute
                        try
                        {

                            // The first source is the LengthAttribute found by type among the
                            // descriptor's attributes. Only a positive value is used, and any
                            // exception leaves theLength at 0.
                            Act.Framework.Database.LengthAttribute lenatt = (Act.Framework.Database.LengthAttribute)TheField.Attributes[typeof(Act.Framework.Database.LengthAttribute)];


                            if (lenatt.Length > 0)
                            {
                                theLength = lenatt.Length;
                            }

                        }
                        catch (Exception)
                        { }
                        // The second source is tried only when the first gave nothing positive.
                        // The StringSizeAttribute size is again used only when it is positive.
                        if (theLength == 0)
                        {
                            try
                            {
                                // try 2: find the stringmaxsize attribute
                                Act.Framework.MutableEntities.StringSizeAttribute strsizeatt = (Act.Framework.MutableEntities.StringSizeAttribute)TheField.Attributes[typeof(Act.Framework.MutableEntities.StringSizeAttribute)];
                                if (strsizeatt.Size > 0)
                                {
                                    theLength = strsizeatt.Size;
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        // This is either attribute's positive value, or 0 when neither gave one.
                        return theLength;

                    }
                    else
                    {
                        // no field found
                        return 0;
                    }
                }
                else
                    {
                        // no field found
                        return 0;
                    }
             
            }

        }

        /// <summary>
        /// Used to set the value of an ACT object's field.
        /// </summary>
        /// <param name="ACTObject">TACTComponent.ACTObject (contact, company, etc.)</param>
        /// <param name="Field">A valid Field Object</param>
        /// <param name="NewData">Data to insert into the ACT field.</param>
        /// <returns>none</returns>
        public void SetDataWithField(object ACTObject, DBFieldDescriptor Field, ref object NewData, bool ThrowException = false)
        {
            // A null field ends the call at once with nothing written and no error, even when
            // ThrowException is true.
            if ((Field == null))
            {
                return;
            }
            // LastStep is updated before each risky step and is shown only in the final error
            // message, so it names the stage where a failure escaped.
            string LastStep = "";
            // The work is done on this local copy. NewData is never assigned, so the caller sees
            // its value unchanged despite the ref.
            object Data = NewData;
            try
            {

                LastStep = "Checking if Data is nothing";
                // Null input is treated as a blank string, so it takes the clearing path below.
                if (Data == null)
                {
                    Data = "";
                }
                LastStep = "Checking if Data is a string";
                // Only strings can take the blank path, and values of any other type go straight
                // to type conversion.
                if (Data is string)
                {
                    LastStep = "Checking if Data is nothing";

                    // Blank means exactly an empty string or a single space, compared as binary
                    // text. Two spaces or a tab are not blank and go on to conversion.
                    if (Conversions.ToBoolean(Operators.OrObject(Operators.ConditionalCompareObjectEqual(Data, " ", false), Operators.ConditionalCompareObjectEqual(Data, "", false))))
                    {
                        LastStep = "Select Case Field.ACTFieldType";
                        // Each type is cleared with its own empty value. Text-like types get an
                        // empty string, and number, decimal, currency, calculated and picture
                        // fields get null. YesNo gets false, and date, time, datetime and
                        // annual-event fields receive a space, an empty string and then null, in
                        // that order. Types not listed are left as they were, but Update still
                        // runs.
                        switch (Field.ACTFieldType)
                        {
                            case FieldDataType.AnnualEvent:
                                LastStep = "Setting AnnualEvent field " + Field.DisplayName;
                                Field.SetValue(ACTObject, " ");
                                Field.SetValue(ACTObject, "");
                                Field.SetValue(ACTObject, null);
                                break;
                            case FieldDataType.Calculated:
                                LastStep = "Setting Calculated field " + Field.DisplayName;
                                Field.SetValue(ACTObject, null);
                                break;
                            case FieldDataType.Character:
                                LastStep = "Setting Character field " + Field.DisplayName;
                                Field.SetValue(ACTObject, "");
                                break;
                            case FieldDataType.Currency:
                                LastStep = "Setting Currency field " + Field.DisplayName;
                                Field.SetValue(ACTObject, null);
                                break;
                            case FieldDataType.Date:
                                LastStep = "Setting Date field " + Field.DisplayName;
                                Field.SetValue(ACTObject, " ");
                                Field.SetValue(ACTObject, "");
                                Field.SetValue(ACTObject, null);
                                break;
                            case FieldDataType.DateTime:
                                LastStep = "Setting DateTime field " + Field.DisplayName;
                                Field.SetValue(ACTObject, " ");
                                Field.SetValue(ACTObject, "");
                                Field.SetValue(ACTObject, null);
                                break;
                            case FieldDataType.Decimal:
                                LastStep = "Setting Decimal field " + Field.DisplayName;
                                Field.SetValue(ACTObject, null);
                                break;
                            case FieldDataType.Email:
                                LastStep = "Setting Email field " + Field.DisplayName;
                                Field.SetValue(ACTObject, "");
                                break;
                            case FieldDataType.InitialCaps:
                                LastStep = "Setting InitialCaps field " + Field.DisplayName;
                                Field.SetValue(ACTObject, "");
                                break;
                            case FieldDataType.Lowercase:
                                LastStep = "Setting Lowercase field " + Field.DisplayName;
                                Field.SetValue(ACTObject, "");
                                break;
                            case FieldDataType.Memo:
                                LastStep = "Setting Memo field " + Field.DisplayName;
                                Field.SetValue(ACTObject, "");
                                break;
                            case FieldDataType.Number:
                                LastStep = "Setting Number field " + Field.DisplayName;
                                Field.SetValue(ACTObject, null);
                                break;
                            case FieldDataType.Phone:
                                LastStep = "Setting Phone field " + Field.DisplayName;
                                Field.SetValue(ACTObject, "");
                                break;
                            case FieldDataType.Picture:
                                LastStep = "Setting Picture field " + Field.DisplayName;
                                Field.SetValue(ACTObject, null);
                                break;
                            case FieldDataType.Time:
                                LastStep = "Setting Time field " + Field.DisplayName;
                                Field.SetValue(ACTObject, " ");
                                Field.SetValue(ACTObject, "");
                                Field.SetValue(ACTObject, null);
                                break;
                            case FieldDataType.Uppercase:
                                LastStep = "Setting Uppercase field " + Field.DisplayName;
                                Field.SetValue(ACTObject, "");
                                break;
                            case FieldDataType.Url:
                                LastStep = "Setting Url field " + Field.DisplayName;
                                Field.SetValue(ACTObject, "");
                                break;
                            case FieldDataType.YesNo:
                                LastStep = "Setting YesNo field " + Field.DisplayName;
                                Field.SetValue(ACTObject, false);
                                break;
                        }
                        // Update runs only on this blank path. A failing cast to MutableEntity or
                        // a failing save is swallowed, and the method then returns without
                        // reaching the conversion below.
                        LastStep = "Calling ACTObject.Update";
                        //*****Update Information Into ACT.***---
                        try
                        {
                            ((MutableEntity)ACTObject).Update();
                        }
                        catch (Exception)
                        {
                        }
                        return;
                    }
                }
                try
                {
                    // On a conversion error a message box is shown and the write continues with
                    // the value unconverted, so any resulting failure surfaces in the SetValue
                    // calls below.
                    Data = GetDataAsTypeForField(Field, Data);
                }
                catch (Exception ex)
                {
                    try
                    {
                        Interaction.MsgBox("Error getting data as correct type for " + Field.DisplayName.ToString() + ".\r\n" + ex.Message);
                    }
                    catch (Exception ex2)
                    {
                        Interaction.MsgBox("Error getting displayname for field.\r\n" + ex2.Message);
                    }
                }
                try
                {
                    // Users 1-8 are readonly to non-existent user objects
                    if (Parser.IsInStr(Field.ColumnName, "USER") && Parser.IsInStr(Field.TableName, "OPP"))
                    {
                        try
                        {
                            // For columns matching USER on tables matching OPP, the value is
                            // written through OpportunityFields by column name, USER1 to USER8. A
                            // matching column with any other name hits the default and writes
                            // nothing. Once boolSkipOpportunityFieldsCollection is true, these
                            // columns use Field.SetValue like any other field.
                            if (!boolSkipOpportunityFieldsCollection)
                                switch (Field.ColumnName.ToUpper())
                                {
                                    case "USER1":
                                        ((Opportunity)ACTObject).OpportunityFields[StandardOpportunityField.User1] = Data;
                                        break;
                                    case "USER2":
                                        ((Opportunity)ACTObject).OpportunityFields[StandardOpportunityField.User2] = Data;
                                        break;
                                    case "USER3":
                                        ((Opportunity)ACTObject).OpportunityFields[StandardOpportunityField.User3] = Data;
                                        break;
                                    case "USER4":
                                        ((Opportunity)ACTObject).OpportunityFields[StandardOpportunityField.User4] = Data;
                                        break;
                                    case "USER5":
                                        ((Opportunity)ACTObject).OpportunityFields[StandardOpportunityField.User5] = Data;
                                        break;
                                    case "USER6":
                                        ((Opportunity)ACTObject).OpportunityFields[StandardOpportunityField.User6] = Data;
                                        break;
                                    case "USER7":
                                        ((Opportunity)ACTObject).OpportunityFields[StandardOpportunityField.User7] = Data;
                                        break;
                                    case "USER8":
                                        ((Opportunity)ACTObject).OpportunityFields[StandardOpportunityField.User8] = Data;
                                        break;
                                    default:
                                        break;
                                }
                            else
                            {
                                Field.SetValue(ACTObject, Data);
                            }

                        }
                        catch (Exception)
                        {
                            // The first failure through OpportunityFields sets the flag on this
                            // instance. This call and every later call on the instance then write
                            // opportunity user columns through Field.SetValue.
                            boolSkipOpportunityFieldsCollection = true;
                            Field.SetValue(ACTObject, Data);
                        }
                    }
                    else
                        Field.SetValue(ACTObject, Data);
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Errors that are not read-only errors get one retry with the value cut to
                        // the field's length. A read-only error instead clears the field's
                        // read-only flag in the schema while it writes again.
                        if (!Parser.IsInStr(ex.Message, "read-only field"))
                        {
                            try
                            {
                                // The ACTField is built from the display name and the record's
                                // runtime class name. GetField replaces it only when CheckField
                                // passes, and its Length caps the retry. Strings.Mid keeps the
                                // first Length characters, so with a length of 5 the value ABCDEFG
                                // is written as ABCDE.
                                ACTField ACTTheField = new ACTField(ACTFM, Field.DisplayName.ToString(), ACTObject.GetType().Name);
                                if (CheckField(ACTTheField))
                                {
                                    ACTTheField = GetField(ACTTheField);
                                }

                                Field.SetValue(ACTObject, Strings.Mid(Conversions.ToString(Data), 1, ACTTheField.Length));
                            }
                            catch (Exception)
                            {
                                // tried again to set the length

                                // if there is a numeric conversion error fix it
                                bool NumericSavingSuccessful = false;
                                // When the truncated retry also fails, the type name in the first
                                // error's message chooses a numeric retry. Conversions.ToInteger
                                // rounds half to even, so if Parser.GetDouble gives 2.5 the field
                                // gets 2, and 3.5 gives 4.
                                if (Parser.IsInStr(ex.Message, "System.Int32"))
                                {
                                    try
                                    {
                                        Field.SetValue(ACTObject, Conversions.ToInteger(Parser.GetDouble(Data)));
                                        NumericSavingSuccessful = true;

                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                else if (Parser.IsInStr(ex.Message, "System.Decimal"))
                                {
                                    try
                                    {
                                        // The Decimal retry converts the same parsed double to
                                        // Decimal, keeping its fraction.
                                        Field.SetValue(ACTObject, Conversions.ToDecimal(Parser.GetDouble(Data)));
                                        NumericSavingSuccessful = true;

                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                else if (Parser.IsInStr(ex.Message, "System.Boolean"))
                                {
                                    try
                                    {
                                        // Boolean fields get the parsed number passed through
                                        // Parser.GetBool.
                                        Field.SetValue(ACTObject, Parser.GetBool(Parser.GetDouble(Data)));
                                        NumericSavingSuccessful = true;

                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                               
                                // If no numeric retry ran, or the one that ran failed, the
                                // original error is only shown, and only in an interactive
                                // session. It is not thrown even when ThrowException is true.
                                if (!NumericSavingSuccessful)
                                {
                                    // still unable to convert
                                    try
                                    {
                                        if (Environment.UserInteractive)
                                        {
                                            Interaction.MsgBox("Error setting value of field \"" + Field.DisplayName.ToString() + "\" to \"" + Data + "\".\r\n" + ex.Message);
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                        else
                        {
                            // On the read-only path the entity type is chosen from the record's
                            // runtime class name. Any name not listed keeps the contact default,
                            // so SetIsReadOnly then looks for the field among contact fields.
                            EntityType TheEntity = EntityType.Contact;
                            string typeName = Strings.UCase(ACTObject.GetType().Name);
                            switch (typeName.ToUpper())
                            {
                                case "CONTACT":
                                    TheEntity = EntityType.Contact;
                                    break;
                                case "COMPANY":
                                    TheEntity = EntityType.Company;
                                    break;
                                case "GROUP":
                                    TheEntity = EntityType.Group;
                                    break;
                                case "OPPORTUNITY":
                                    TheEntity = EntityType.Opportunity;
                                    break;
                            }
                            // This changes the field definition in the database, not just this
                            // record, and locks the database for customization while it runs. The
                            // field is made read-only again after the write.
                            SetIsReadOnly(Field.DisplayName.ToString(), TheEntity, false);
                            try
                            {
                                Field.SetValue(ACTObject, Data);
                            }
                            finally
                            {
                                // The finally makes the field read-only again even when the write
                                // throws, and that exception then goes on to the catch below.
                                SetIsReadOnly(Field.DisplayName.ToString(), TheEntity, true);
                            }
                        }
                    }
                    catch (Exception outerEx)
                    {
                        // Without ThrowException, each failure is at most shown in a message box,
                        // and a failing message box moves on to the next, simpler message. With
                        // ThrowException the error is rethrown at each level and again by the
                        // outermost catch, so it reaches the caller.
                        try
                        {
                            if (!ThrowException)
                            {
                                if (Environment.UserInteractive)
                                {
                                    Interaction.MsgBox("Error getting data and fieldname for " + Field.DisplayName.ToString() + ".\r\n" + outerEx.Message);
                                }
                            }
                            else
                            {
                                throw outerEx;
                            }
                        }
                        catch (Exception ex3)
                        {
                            try
                            {
                                if (!ThrowException)
                                {
                                    if (Environment.UserInteractive)
                                    {
                                        Interaction.MsgBox("Error getting fieldname with data = " + Data + ".\r\n" + ex3.Message);
                                    }
                                }
                                else
                                {
                                    throw ex3;
                                }
                            }
                            catch (Exception ex4)
                            {
                                if (!ThrowException)
                                {
                                    if (Environment.UserInteractive)
                                    {
                                        Interaction.MsgBox("Error reading either the field or the data.\r\n" + ex4.Message);
                                    }
                                }
                                else
                                {
                                    throw ex4;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Without ThrowException, errors whose message contains "does not allow" are
                // dropped silently. Other errors are shown only in an interactive session, along
                // with the step, record type, table, column and value.
                if (!ThrowException)
                {
                    if (!Parser.IsInStr(ex.Message, "does not allow"))
                    {
                        if (Environment.UserInteractive)

                        {
                            // A null NewData shows an empty type name.
                            System.Windows.Forms.MessageBox.Show(String.Format("Error setting field value while '{0}'.\r\nActObject: {1}\r\nField: {2}.{3}\r\nNewData Type: {4}\r\nNewData Val: {5}\r\nError: {6}", LastStep, ACTObject.GetType().Name, Field.TableName, Field.ColumnName, NewData?.GetType().Name, NewData, ex.Message));
                        }
                    }
                }
                else
                {
                    // Every error that escapes the steps above, including the nested rethrows,
                    // leaves the method here when ThrowException is true.
                    throw ex;
                }
            }
        }





        /// <summary>
        /// Sets the IsReadOnly value for a field to true or false.
        /// </summary>
        /// <param name="FieldName">The field to set as writable or read-only</param>
        /// <param name="IsReadOnly">True for read-only, false for not read only.</param>
        /// <returns>The IsReadOnly value that was requested</returns>
        public bool SetIsReadOnly(string FieldName, EntityType EntityType, bool IsReadOnly)
        {
            // The entity type is mapped through GetACTEntityType and cast to a record type, and
            // the field is looked up by name in that record type's collection. The flag is changed
            // on the descriptor first and then saved while the database is locked for
            // customization.
            RecordType erRecord = (RecordType)GetACTEntityType(EntityType);
            FieldDescriptorCollection ctCollection = ACTFM.Fields.GetFields(erRecord);
            FieldDescriptor ctDescriptor = null;

            ctDescriptor = ctCollection[FieldName];
            ctDescriptor.IsReadOnly = IsReadOnly;

            // The lock is released even when Save fails, because the save error is swallowed. A
            // failing lock or unlock call is not caught and reaches the caller.
            ACTFM.Database.LockDatabase(DatabaseLockReason.Customization);
            try
            {
                ACTFM.Fields.Save(ctDescriptor);
            }
            catch (Exception)
            {

            }
            ACTFM.Database.UnlockDatabase();

            // The requested value is returned whether or not Save succeeded, so it does not
            // confirm the stored state.
            return IsReadOnly;
        }


        public Act.Framework.Users.User ACTGetUser(string UsernameOrID)
        {

            // Blank or whitespace-only input returns the current user without touching the cache.
            // A null name throws here.
            if (UsernameOrID.Trim().Length == 0)
            {
                return ACTFM.CurrentUser;
            }

            // The framework's user list is read on every call, but it is only used to build the
            // cache the first time.
            Act.Framework.Users.User[] AllUsersArray = ACTFM.Users.Users;


            // AllUsers is kept on the instance and built once. Later calls add users to it but
            // never remove or refresh entries, so a cached login or display name stays as first
            // read.
            if (AllUsers == null)
            {
                AllUsers = new List<ACTUser>();
                for (int i = 0; i <= AllUsersArray.Length - 1; i++)
                {
                    // Each cache entry keeps the framework user together with its ID, login and
                    // display name as read at this moment.
                    AllUsers.Add(new ACTUser(ACTFM, AllUsersArray[i], AllUsersArray[i].ID, AllUsersArray[i].UserLogOn, AllUsersArray[i].DisplayName));
                }
            }
            bool isfound = false;
            for (int i = 0; i <= AllUsers.Count - 1; i++)
            {
                // A user matches on login, display name or ID text, all compared
                // case-insensitively, and the first match in cache order is returned. The
                // non-short-circuit | evaluates all three comparisons every time.
                if ((UsernameOrID.ToUpper() == AllUsers[i].UserLogin.ToUpper()) | (UsernameOrID.ToUpper() == AllUsers[i].DisplayName.ToUpper()) | (UsernameOrID.ToUpper() == AllUsers[i].UserID.ToString().ToUpper()))
                {
                    isfound = true;
                    return AllUsers[i].User;
                }
            }

            // On a miss, each framework user whose ID is not yet cached is appended, after
            // comparing it with every cached entry.
            bool updated = false;
            if (isfound == false)
            {
                for (int i = 0; i <= (ACTFM.Users.Users.Length - 1); i++)
                {
                    bool isCached = false;
                    for (int j = 0; j <= AllUsers.Count - 1; j++)
                    {
                        if (ACTFM.Users.Users[i].ID == AllUsers[j].UserID) { isCached = true; }
                    }
                    if (!isCached)
                    {
                        updated = true;
                        AllUsers.Add(new ACTUser(ACTFM, ACTFM.Users.Users[i], ACTFM.Users.Users[i].ID, ACTFM.Users.Users[i].UserLogOn, ACTFM.Users.Users[i].DisplayName));
                    }
                }
            }

            // The search repeats only when something was appended. Otherwise, or when the new
            // users still do not match, null is returned.
            if (updated) {

                for (int i = 0; i <= AllUsers.Count - 1; i++)
                {
                    if ((UsernameOrID.ToUpper() == AllUsers[i].UserLogin.ToUpper()) | (UsernameOrID.ToUpper() == AllUsers[i].DisplayName.ToUpper()) | (UsernameOrID.ToUpper() == AllUsers[i].UserID.ToString().ToUpper()))
                    {
                        return AllUsers[i].User;
                    }
                }
            
            }

            return null;
        }

        public void SetRecordManager(object ACTObject, string Username)
        {
            // The record type is chosen by its runtime class name. Any other type is ignored
            // without an error. A name that matches no user leaves a note's or history's manager
            // as it was.
            string typeName = Strings.UCase(ACTObject.GetType().Name);

            // A blank Username resolves to the current user through ACTGetUser. A name with no
            // match gives null, which contacts, companies, groups and opportunities receive as is.
            Act.Framework.Users.User newUser = ACTGetUser(Username);

            switch (typeName)
            {
                case "CONTACT":
                    ((Contact)ACTObject).SetRecordManager(newUser);
                    break;
                case "COMPANY":
                    ((Company)ACTObject).SetRecordManager(newUser);
                    break;
                case "GROUP":
                    ((Act.Framework.Groups.Group)ACTObject).SetRecordManager(newUser);
                    break;
                case "NOTE":
                    if (newUser != null)
                        ((Note)ACTObject).ManageUserID = newUser.ID;
                    break;
                case "HISTORY":
                    if (newUser != null)
                        ((History)ACTObject).ManageUserID = newUser.ID;
                    break;
                case "OPPORTUNITY":
                    // An opportunity gets exactly one retry of the same call, and a second failure
                    // is swallowed. Failures for contacts, companies and groups reach the caller.
                    Opportunity opp = (Opportunity)ACTObject;
                    try
                    {
                        opp.SetRecordManager(newUser);
                    }
                    catch (Exception)
                    {
                        // Try to save again
                        try
                        {
                            opp.SetRecordManager(newUser);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs Query on the given connection and returns a copy of the first result table. Returns
        /// null when Connection is null.
        /// </summary>
        internal DataTable SqlGetDataTable(SqlConnection Connection, string Query)
        {

            if ((Connection != null))
            {

                // A connection that is not open is rebuilt from its saved connection string and
                // database. The replacement is a local object, so the caller's variable still
                // refers to the disposed original; the replacement is closed before this returns.
                SqlConnection GivenConnection = Connection;
                if (Connection.State != System.Data.ConnectionState.Open)
                {
                    // If the database has been opened or closed, it closes the connection and opens a new one. This is so that it remembers the pre-opened connection.
                    string savedConnectionString = Connection.ConnectionString;
                    string savedDatabase = Connection.Database;
                    // destroy connection and re-create
                    try
                    {
                        // The caller's own connection object is disposed here when it was not
                        // open, and any disposal error is ignored.
                        Connection.Dispose();
                        Connection = null;
                    }
                    catch (Exception)
                    {
                    }
                    // If reopening fails the error is ignored, and the query below then fails and
                    // enters the retry handling.
                    try
                    {
                        Connection = new SqlConnection(savedConnectionString);
                        Connection.Open();
                        // ChangeDatabase gives the new connection the same database as the old
                        // one, even if the old one had switched away from the database in its
                        // string.
                        Connection.ChangeDatabase(savedDatabase);
                    }
                    catch (Exception)
                    {
                    }
                }
                DataTable sqldt = null;
                try
                {
                    bool DataTableFilled = false;
                    int attemptcount = 0;

                    // Each failure raises attemptcount, and the message text decides the next
                    // move. The loop waits, rebuilds the connection, retries at once for
                    // ConnectionString property messages, or throws. For example, a lock error on
                    // the first 29 attempts followed by success returns normally, while a
                    // thirtieth failure throws.
                    while (!DataTableFilled)
                    {

                        try
                        {
                            System.Data.SqlClient.SqlCommand SQLCommandObject = new System.Data.SqlClient.SqlCommand(Query, Connection);
                            // A CommandTimeout of 0 lets the command run with no time limit.
                            SQLCommandObject.CommandTimeout = 0;
                            SqlDataAdapter SQLDataAdapterObject = new SqlDataAdapter(SQLCommandObject);
                            DataSet ds = new DataSet("Data");
                            SQLDataAdapterObject.Fill(ds);
                            // Only the first table of the result is kept, and any further result
                            // sets are dropped.
                            sqldt = ds.Tables[0];
                            sqldt.TableName = ds.Tables[0].TableName;
                            try
                            {
                                SQLCommandObject.Dispose();
                                SQLCommandObject = null;
                                SQLDataAdapterObject.Dispose();
                                SQLDataAdapterObject = null;
                            }
                            catch (Exception)
                            {
                            }

                            DataTableFilled = true;


                            // The break ends the loop right after success, before the flag is
                            // tested again.
                            break;
                        }
                        catch (Exception e)
                        {
                            attemptcount += 1;
                            // Every kind of error throws at the latest on the thirtieth attempt.
                            if (attemptcount >= 30)
                            {
                                // quit if this has tried >=30 times
                                throw (new Exception("Error performing query.  Query used was:\r\n" + Query, e));
                            }
                            // generic deadlock errors
                            if (Parser.IsInStr(e.Message, "lock") | Parser.IsInStr(e.Message, "already open datareader"))
                            {
                                //Sleep 0 to 0.5 seconds
                                Thread.Sleep(Parser.GRand(0, 500));
                            }
                            else if (Parser.IsInStr(e.Message, "internal connection") | Parser.IsInStr(e.Message, "open and available"))
                            {
                                // ACT hasn't responded by the connection not being open. Just recreate the connection!
                                string savedConnectionString = Connection.ConnectionString;
                                // Connection errors rebuild the connection from its saved string
                                // and database and then retry. The first rebuild disposes the
                                // caller's own connection object before replacing it locally.
                                string savedDatabase = Connection.Database;
                                // destroy connedction and re-create
                                try
                                {
                                    Connection.Dispose();
                                    Connection = null;
                                }
                                catch (Exception)
                                {
                                }
                                try
                                {
                                    Connection = new SqlConnection(savedConnectionString);
                                    Connection.Open();

                                    Connection.ChangeDatabase(savedDatabase);

                                }
                                catch (Exception)
                                {
                                }
                            }
                            else if (!Parser.IsInStr(e.Message, "ConnectionString property"))
                            {
                                // Any other error throws at once unless the inner error says
                                // "Cannot find table 0".
                                bool canimmediatelyquit = false;
                                // A missing result table gives an empty table named "Nothing"
                                // instead of an error, and the loop ends with it.
                                if (e.InnerException != null && Parser.IsInStr(e.InnerException.Message, "Cannot find table 0"))
                                {
                                    canimmediatelyquit = true;
                                    sqldt = new DataTable();
                                    sqldt.TableName = "Nothing";
                                    DataTableFilled = true;
                                }

                                if (!canimmediatelyquit)
                                {
                                    if (e != null)
                                    {
                                        throw (new Exception("Error performing query.  Query used was:\r\n" + Query, e));
                                    }
                                    else
                                    {
                                        throw (new Exception("Error performing query.  Query used was:\r\n" + Query));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // SqlException is rethrown as is. The loop itself throws wrapped Exception
                    // objects, which pass this catch untouched.
                    throw ex;
                }
                finally
                {
                    // Only a replacement made in this call is disposed here, though a rebuild
                    // above may already have disposed the caller's original.
                    if (Connection != GivenConnection && Connection != null)
                        Connection.Dispose();
                }

                // A copy is returned so that the working table can be disposed. Its name is set on
                // the copy explicitly, so the name Nothing survives in the empty case.
                var returnvalue = sqldt.Copy();

                returnvalue.TableName = sqldt.TableName;

                // ACT!Memory Issues
                try
                {
                    sqldt.Dispose();
                    sqldt = null;
                }
                catch (Exception)
                {
                }

                return returnvalue;
            }

            return null;
        }


        /// <summary>
        /// Returns the left precision from the field's DecimalPrecisionAttribute, or 0 when the
        /// field has none. The framework object is passed in because the method is static. The
        /// field is looked up by name in the collection for the mapped record type.
        /// </summary>
        public static int GetPrecisionLeft(Act.Framework.ActFramework actfm, string FieldName, EntityType EntityType)
        {
            int theLeftPrec = 0;
            RecordType erRecord = (RecordType)GetACTEntityType(EntityType);
            FieldDescriptorCollection ctCollection = actfm.Fields.GetFields(erRecord);
            FieldDescriptor ctDescriptor = null;

            ctDescriptor = ctCollection[FieldName];
            int LastAttributeIndex = ctDescriptor.Attributes.Count - 1;
            for (int j = 0; j <= LastAttributeIndex; j++)
            {
                // The full type name is compared as text ignoring case, as in GetPicklistName. The
                // last matching attribute wins.
                if (string.Equals(ctDescriptor.Attributes[j].GetType().ToString(), "Act.FrameWork.Database.DecimalPrecisionAttribute", StringComparison.OrdinalIgnoreCase))
                {
                    theLeftPrec = ((DecimalPrecisionAttribute)ctDescriptor.Attributes[j]).LeftPrecision;
                }
            }


            return theLeftPrec;
        }

        /// <summary>
        /// Uses the same lookup as GetPrecisionLeft and returns RightPrecision from the last
        /// matching DecimalPrecisionAttribute, or 0 when there is none.
        /// </summary>
        public static int GetPrecisionRight(Act.Framework.ActFramework actfm, string FieldName, EntityType EntityType)
        {
            int theRightPrec = 0;
            RecordType erRecord = (RecordType)GetACTEntityType(EntityType);
            FieldDescriptorCollection ctCollection = actfm.Fields.GetFields(erRecord);
            FieldDescriptor ctDescriptor = null;
            ctDescriptor = ctCollection[FieldName];

            int LastAttributeIndex = ctDescriptor.Attributes.Count - 1;
            for (int j = 0; j <= LastAttributeIndex; j++)
            {
                if (string.Equals(ctDescriptor.Attributes[j].GetType().ToString(), "Act.FrameWork.Database.DecimalPrecisionAttribute", StringComparison.OrdinalIgnoreCase))
                {
                    theRightPrec = ((DecimalPrecisionAttribute)ctDescriptor.Attributes[j]).RightPrecision;
                }
            }

            return theRightPrec;

        }

        /// <summary>
        /// Returns the Mask of the last attribute whose full type name matches MaskAttribute
        /// ignoring case, or an empty string when the field has none.
        /// </summary>
        public static string GetFieldFormat(Act.Framework.ActFramework actfm, string FieldName, EntityType EntityType)
        {
            string theFormat = "";
            RecordType erRecord = (RecordType)GetACTEntityType(EntityType);
            FieldDescriptorCollection ctCollection = actfm.Fields.GetFields(erRecord);
            FieldDescriptor ctDescriptor = null;
            ctDescriptor = ctCollection[FieldName];

            int LastAttributeIndex = ctDescriptor.Attributes.Count - 1;
            for (int j = 0; j <= LastAttributeIndex; j++)
            {
                if (string.Equals(ctDescriptor.Attributes[j].GetType().ToString(), "Act.FrameWork.Database.MaskAttribute", StringComparison.OrdinalIgnoreCase))
                {
                    theFormat = ((MaskAttribute)ctDescriptor.Attributes[j]).Mask;
                }
            }

            return theFormat;
        }

        /// <summary>
        /// Returns whether the field is tracked, read directly from IsTracked. Lookup errors are
        /// not caught and reach the caller.
        /// </summary>
        public static bool GetGenerateHistory(Act.Framework.ActFramework actfm, string FieldName, EntityType EntityType)
        {

            RecordType erRecord = (RecordType)GetACTEntityType(EntityType);
            FieldDescriptorCollection ctCollection = actfm.Fields.GetFields(erRecord);
            FieldDescriptor ctDescriptor = null;
            ctDescriptor = ctCollection[FieldName];
            
            

            return ctDescriptor.IsTracked;

        }

        
        /// <summary>
        /// Returns the field's AllowEmpty setting. Any error while indexing the collection or
        /// reading the property returns true. Errors from GetFields itself happen outside the try
        /// and reach the caller.
        /// </summary>
        public static bool GetAllowBlank(Act.Framework.ActFramework actfm, string FieldName, EntityType EntityType)
        {

            bool allowBlank = false;
            RecordType erRecord = (RecordType)GetACTEntityType(EntityType);
            FieldDescriptorCollection ctCollection = actfm.Fields.GetFields(erRecord);
            FieldDescriptor ctDescriptor = null;
            try
            {
                ctDescriptor = ctCollection[FieldName];
                allowBlank = ctDescriptor.AllowEmpty;
            }
            catch (Exception)
            {

                return true;
            }


            return allowBlank;

        }
    }





}
