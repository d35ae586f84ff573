using System.Linq;

namespace ACTFMFunctions
{
    /// <summary>
    /// Defines the type of field to return
    /// </summary>
    public enum ReturnDataType
    {
        /// <summary>
        /// The field display name
        /// </summary>
        DisplayName = 0,
        /// <summary>
        /// The field name
        /// </summary>
        FieldName = 1,
        /// <summary>
        /// The tle name
        /// </summary>
        TableName = 2,
        /// <summary>
        /// The field object from AFW.NET
        /// </summary>
        FieldObject = 3
    }
}
