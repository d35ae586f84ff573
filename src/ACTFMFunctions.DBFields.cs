using System;
using System.Collections.Generic;
using Act.Framework.ComponentModel;
using Act.Framework.Database;
using Microsoft.VisualBasic;

namespace ACTFMFunctions
{
    public partial class ACTFMFunctions
    {
        /// <summary>
        /// Gets the database column of a field given by display or database name, or null when
        /// the entity has no such field.
        /// </summary>
        public string ACTGetDBFieldName(string FieldName, string Entity, bool ExpandedSearch = false, bool FirstMatch = false, bool NoErrors = false)
        {
            DBFieldDescriptor Field = ACTGetDBFieldObject(FieldName, Entity, ExpandedSearch, FirstMatch);
            return Field == null ? null : Field.ColumnName;
        }

        /// <summary>
        /// Gets the upper-case database table of a field given by display or database name, or
        /// null when the entity has no such field.
        /// </summary>
        public string ACTGetDBTableName(string FieldName, string Entity, bool ExpandedSearch = false, bool FirstMatch = false, bool NoErrors = false)
        {
            DBFieldDescriptor Field = ACTGetDBFieldObject(FieldName, Entity, ExpandedSearch, FirstMatch);
            return Field == null ? null : Strings.UCase(Field.TableName);
        }

        /// <summary>
        /// Gets the entity's own field descriptor for a display, alias or database name.
        /// ExpandedSearch also compares display names and aliases ignoring case; FirstMatch
        /// accepts the first field whose name contains the one asked for. For Contact, a secondary
        /// contact field is found when the contact has no field by that name. Null when nothing is found.
        /// </summary>
        public DBFieldDescriptor ACTGetDBFieldObject(string FieldName, string Entity, bool ExpandedSearch = false, bool FirstMatch = false)
        {
            if (string.IsNullOrEmpty(FieldName) || string.IsNullOrEmpty(Entity))
            {
                return null;
            }
            string cType = FieldListEntity(Entity);

            ACTField[] Fields;
            try
            {
                Fields = ACTGetFieldListAsActField(cType, ReturnDataType.FieldObject);
            }
            catch (Exception)
            {
                // the entity's field list cannot be read
                return null;
            }

            string UName = Strings.UCase(FieldName);
            foreach (ACTField Field in Fields)
            {
                if (Field.DisplayName == FieldName || Field.AliasName == FieldName || Strings.UCase(Field.ColumnName) == UName)
                {
                    return Field.Field;
                }
            }
            if (ExpandedSearch)
            {
                foreach (ACTField Field in Fields)
                {
                    if (Strings.UCase(Field.DisplayName) == UName || Strings.UCase(Field.AliasName) == UName)
                    {
                        return Field.Field;
                    }
                }
            }
            if (FirstMatch)
            {
                foreach (ACTField Field in Fields)
                {
                    if (Parser.IsInStr(Strings.UCase(Field.DisplayName), UName) || Parser.IsInStr(Strings.UCase(Field.AliasName), UName))
                    {
                        return Field.Field;
                    }
                }
            }
            if (cType == "CONTACT")
            {
                return ACTGetDBFieldObject(FieldName, "SecondaryContact", ExpandedSearch, FirstMatch);
            }
            return null;
        }

        // The entity's name as ACTGetFieldListAsActField knows it: record type names spell the
        // secondary contact and the opportunity product otherwise.
        private static string FieldListEntity(string Entity)
        {
            string cType = Strings.UCase(Entity);
            if (cType == "SECONDARYCONTACT")
            {
                return "SECONDARY CONTACT";
            }
            if (cType == "OPPPRODUCT")
            {
                return "OPPORTUNITYPRODUCT";
            }
            return cType;
        }

        /// <summary>
        /// Gets the entity's e-mail fields.
        /// </summary>
        public List<DBFieldDescriptor> ACTGetEmailFieldsForEntity(EntityType TheEntityType)
        {
            List<DBFieldDescriptor> output = new List<DBFieldDescriptor>();
            foreach (ACTField Field in ACTGetFieldListAsActField(FieldListEntity(Enum.GetName(typeof(EntityType), TheEntityType)), ReturnDataType.FieldObject))
            {
                if (Field.Field.ACTFieldType == FieldDataType.Email)
                {
                    output.Add(Field.Field);
                }
            }
            return output;
        }
    }
}
