/*
 * GetData reads one named field from an Act! entity object and returns it either as display text
 * or as the raw value. It first works out the object's type name and builds an ACTField for the
 * request. A request for the entity's ID is answered straight from the object. Any other field
 * must pass CheckField, and is then read through the resolved field descriptor, then through a
 * descriptor found by display name, and last by a direct SQL query against the field's table.
 * Date-like values are then tidied before returning, and any exception returns null, with a
 * warning box unless Silent is set.
 */
using System;
using System.Text;
using Act.UI;
using Act.Framework;
using Act.Framework.Database;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace ACTFMFunctions
{
    public partial class ACTFMFunctions
    {
        /// <summary>
        /// Silent hides the warning box, SkipID sends "ID" names through the normal field lookup,
        /// and ReturnString chooses formatted text over the raw value; null comes back when
        /// CheckField rejects the field or an exception is caught.
        /// </summary>
        public object GetData(object ACTObject, string FieldName, Boolean Silent = false, Boolean SkipID = false, Boolean ReturnString = true)
        {
            string CurrentStep = "";
            try
            {
                // CurrentStep is updated before each step so the error message can say which step
                // was running when the exception occurred.
                var ObjectType = "";
                CurrentStep = "Getting the ObjectType";
                // The runtime class name is upper-cased, so a Contact object gives "CONTACT",
                // which is the form the ID switch below matches on.
                ObjectType = ACTObject.GetType().Name.ToUpper();
                if (ObjectType == "CUSTOMSUBENTITY")
                {
                    // A custom sub-entity is known by its entity name instead; that name is kept
                    // as it is, and the ID test upper-cases both sides before comparing.
                    ObjectType = ((Act.Framework.MutableEntities.MutableEntity)ACTObject).EntityName;
                }
                CurrentStep = "Creating the ACTField";
                // MyField supplies the display name, requested object type, column name and table
                // name that the fallback reads below rely on.
                ACTField MyField = new ACTField(this.ACTFM, FieldName, ACTObject);
                if (!(SkipID))
                {
                    CurrentStep = "Checking if we want the ID";
                    // Both "ID" and the type-prefixed form, such as "CONTACTID", count as an ID
                    // request. An unknown type returns an all-zero Guid string rather than
                    // throwing. A custom sub-entity, whose ObjectType is its entity name, is
                    // matched by its class.
                    if (FieldName.ToUpper() == "ID" | FieldName.ToUpper() == ObjectType.ToUpper() + "ID")
                    {
                        // The `?? ""` turns a null ObjectType into the default case; for example,
                        // FieldName "contactid" on a Contact matches "CONTACT" + "ID" and returns
                        // the contact's ID.
                        switch (ACTObject is Act.Framework.CustomEntities.CustomSubEntity ? "CUSTOMENTITY" : ObjectType ?? "")
                        {
                            case "CONTACT":
                                return ((Act.Framework.Contacts.Contact)ACTObject).ID.ToString();
                            case "COMPANY":
                                return ((Act.Framework.Companies.Company)ACTObject).ID.ToString();
                            case "GROUP":
                                return ((Act.Framework.Groups.Group)ACTObject).ID.ToString();
                            case "ACTIVITY":
                                // Activities expose their key as ActivityId rather than ID.
                                return ((Act.Framework.Activities.Activity)ACTObject).ActivityId.ToString();
                            case "NOTE":
                                return ((Act.Framework.Notes.Note)ACTObject).ID.ToString();
                            case "HISTORY":
                                return ((Act.Framework.Histories.History)ACTObject).ID.ToString();
                            case "OPPORTUNITY":
                                return ((Act.Framework.Opportunities.Opportunity)ACTObject).ID.ToString();
                            case "PRODUCT":
                            // Both labels are handled as an OpportunityProduct, so either type
                            // name yields that object's ID.
                            case "OPPORTUNITYPRODUCT":
                                return ((Act.Framework.Opportunities.OpportunityProduct)ACTObject).ID.ToString();
                            case "CUSTOMENTITY":
                                return ((Act.Framework.CustomEntities.CustomSubEntity)ACTObject).ID.ToString();
                            default:
                                return Guid.Empty.ToString();
                        }
                    }
                }
                CurrentStep = "Running CheckField";
                // When CheckField returns false, nothing is read and the method returns null.
                if (CheckField(MyField))
                {
                    dynamic val = null;
                    CurrentStep = "Trying to get the field";
                    // GetField replaces MyField with the resolved field, whose Field property is
                    // used both for reading here and for the field type check at the end.
                    MyField = GetField(MyField);
                    CurrentStep = "Setting val to MyField.Field.GetValue(ACTObject)";
                    // ThrowError records that the descriptor reads failed, which sends control to
                    // the direct SQL read further down.
                    var ThrowError = false;
                    try
                    {
                        val = MyField.Field.GetValue(ACTObject);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            // The second attempt looks the descriptor up by display name and
                            // requested object type instead of using the resolved field.
                            val = ACTGetDBFieldObject(MyField.DisplayName, MyField.RequestedObjectType).GetValue(ACTObject);
                        }
                        catch (Exception)
                        {
                            ThrowError = true;
                        }
                    }
                    // A null result, even from a read that did not throw, triggers the
                    // display-name lookup again; ThrowError is reset first, so only the outcome of
                    // this retry decides whether SQL is used.
                    if (val == null)
                    {
                        try
                        {
                            ThrowError = false;
                            val = ACTGetDBFieldObject(MyField.DisplayName, MyField.RequestedObjectType).GetValue(ACTObject);
                        }
                        catch (Exception)
                        {
                            ThrowError = true;
                        }
                    }
                    if (ThrowError == true)
                    {
                        // The connection is declared outside the try so the catch block can
                        // dispose it.
                        System.Data.SqlClient.SqlConnection cn = null;
                        try
                        {
                            // If the lookup does not return a MutableEntityFieldDescriptor, the
                            // cast throws and the catch below leaves val as it was.
                            var field = (Act.Framework.MutableEntities.MutableEntityFieldDescriptor)ACTGetDBFieldObject(FieldName, MyField.RequestedObjectType);
                            dynamic col = null;
                            // These names from MyField are the defaults, used unless column
                            // metadata is found on the descriptor.
                            string ColName = MyField.ColumnName;
                            string TableName = MyField.TableName;
                            string TypeColumnName = "";
                            string TypeColumnValue = "";
                            try
                            {
                                // Any failure reading the "column" property is ignored, leaving
                                // col null and the MyField names in place.
                                col = Parser.GetReflectedProperty(field, "column");
                            }
                            catch (Exception)
                            { }
                            if (col != null)
                            {
                                ColName = Conversions.ToString(col.ColumnName);
                                TableName = Conversions.ToString(col.TableName);
                                try
                                {
                                    // A missing type column name stays empty, which selects the
                                    // single-condition query below.
                                    TypeColumnName = Conversions.ToString(col.TypeColumnName);
                                }
                                catch (Exception)
                                { }
                                try
                                {
                                    // When present, the type column name and value add a second
                                    // condition to the query.
                                    TypeColumnValue = Conversions.ToString(col.TypeColumnValue);
                                }
                                catch (Exception)
                                { }
                            }
                            // The key column is named from the requested type, so "Opportunity"
                            // gives "OPPORTUNITYID".
                            string IdColumnName = MyField.RequestedObjectType.ToUpper() + "ID";
                            var ApplicationPassword = Keystroke.SQLFunctions.SQLFunctions.GetKeystrokeApplicationPass(this.ACTFM, "<APPLICATION_KEY>", "<APPLICATION_SECRET>");
                            // The connection is built for the current Act! database using the
                            // application password fetched on the line above.
                            cn = new Keystroke.SQLFunctions.SQLFunctions(this.ACTFM, this.ACTFM.CurrentDatabase, ApplicationPassword).sqlConnection;
                            // The connection is opened only when it is not already open.
                            if (cn.State != System.Data.ConnectionState.Open)
                            {
                                cn.Open();
                            }
                            if (TypeColumnName.Trim().Length == 0)
                            {
                                // Each identifier is bracketed with any "]" doubled, so table
                                // "A]B" becomes "[A]]B]", and the object's ID goes in as a string
                                // parameter; ExecuteScalar returns the first column of the first
                                // row, null when no row matches, or DBNull for a NULL column.
                                var aCommand = new System.Data.SqlClient.SqlCommand("SELECT [" + ColName.Replace("]", "]]") + "] FROM [" + TableName.Replace("]", "]]") + "] WHERE [" + IdColumnName.Replace("]", "]]") + "] = @ObjectID", cn);
                                aCommand.Parameters.AddWithValue("@ObjectID", ((Act.Framework.MutableEntities.MutableEntity)ACTObject).ID.ToString());
                                val = aCommand.ExecuteScalar();
                                aCommand.Dispose();
                            }
                            else
                            {
                                var aCommand = new System.Data.SqlClient.SqlCommand("SELECT [" + ColName.Replace("]", "]]") + "] FROM [" + TableName.Replace("]", "]]") + "] WHERE [" + IdColumnName.Replace("]", "]]") + "] = @ObjectID AND [" + TypeColumnName.Replace("]", "]]") + "] = @EntityValue", cn);
                                aCommand.Parameters.AddWithValue("@ObjectID", ((Act.Framework.MutableEntities.MutableEntity)ACTObject).ID.ToString());
                                aCommand.Parameters.AddWithValue("@EntityValue", (object)TypeColumnValue ?? DBNull.Value);
                                val = aCommand.ExecuteScalar();
                                aCommand.Dispose();
                            }
                            // On success the connection is closed here; on failure the catch
                            // disposes it instead.
                            cn.Close();

                        }
                        catch (Exception)
                        {
                            // Exceptions from the SQL path are swallowed, so val keeps the value
                            // it had before and the method carries on.
                            if (cn != null)
                                cn.Dispose();
                        }
                    }
                    CurrentStep = "Checking if it's a date and we need to do special stuff";
                    // The rule applies only when the upper-cased field name contains "DATE" and
                    // the value's text is empty; a DBNull from the query, whose text is empty, in
                    // a field named "Birth Date" becomes 1/1/1900 midnight.
                    if (val != null && Strings.InStr(Strings.UCase(FieldName), "DATE", CompareMethod.Binary) > 0 && string.IsNullOrEmpty(val.ToString()))
                    {
                        // Because the text checks below compare against fixed English wording,
                        // "1/1/1900 12:00:00 AM" in a Date field is trimmed to "1/1/1900" only
                        // when the current culture formats dates that way.
                        val = Conversions.ToDate(@"1/1/1900 12:00:00 AM");
                    }

                    CurrentStep = "returning our value";
                    if (ReturnString == true)
                    {
                        if (val != null)
                        {
                            // Date, Time, DateTime and AnnualEvent fields get time tidying. A value that is only midnight
                            // becomes an empty string, and Date and AnnualEvent fields have a trailing
                            // midnight time removed, leaving just the date.
                            switch (Conversions.ToByte(MyField.Field.ACTFieldType))
                            {
                                case (byte)FieldDataType.Date:
                                case (byte)FieldDataType.Time:
                                case (byte)FieldDataType.DateTime:
                                case (byte)FieldDataType.AnnualEvent:
                                    if (val.ToString() == "12:00:00 AM")
                                    {
                                        return "";
                                    }
                                    else
                                    {
                                        switch (Conversions.ToByte(MyField.Field.ACTFieldType))
                                        {
                                            case (byte)FieldDataType.Date:
                                            case (byte)FieldDataType.AnnualEvent:
                                                // The time suffix is removed only for Date and
                                                // AnnualEvent fields; Time and DateTime values keep
                                                // their full text.
                                                return val.ToString().Replace(" 12:00:00 AM", "");
                                            default:
                                                return val.ToString();
                                        }
                                    }
                                default:
                                    return val.ToString();
                            }

                        }
                        else
                        {
                            // A null value in string mode becomes an empty string rather than
                            // null.
                            return "";
                        }
                    }
                    else
                    {
                        // In raw mode the value is returned unformatted, which can be null or a
                        // database value from the SQL query.
                        return val;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Unless Silent is set, a warning box shows the step that failed, taken from
                // CurrentStep, together with the exception. Both paths return null.
                if (!(Silent))
                {
                    var ErrMessage = new System.Text.StringBuilder();
                    ErrMessage.AppendLine("GetData:  " + Information.Err().Description);
                    ErrMessage.AppendLine("FieldName: " + FieldName);
                    ErrMessage.AppendLine("Object Type:  " + ACTObject.GetType().ToString());
                    ErrMessage.AppendLine("Error occurred while " + CurrentStep);
                    ErrMessage.AppendLine("Error:");
                    ErrMessage.AppendLine(String.Format("{0}", ex));
                    // After the box is dismissed, control falls through to the null return below.
                    System.Windows.Forms.MessageBox.Show(ErrMessage.ToString(), "ACTFM Functions", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
                else
                {
                    return null;
                }
                return null;
            }
        }
    }
}
