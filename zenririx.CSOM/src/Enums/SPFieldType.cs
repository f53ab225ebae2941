using System;

namespace zenririx.CSOM.Enums
{
    /// <summary>
    /// SharePoint field types a change log column is checked against by its stored type name
    /// (ChangeLogColumn.FieldType holds the field's TypeAsString, e.g. "Lookup", "LookupMulti").
    /// </summary>
    public enum SPFieldType
    {
        Lookup,
        LookupMulti
    }

    public static class SPFieldTypeExtensions
    {
        /// <summary>
        /// True when the type name is the given field type's name (case-insensitive).
        /// </summary>
        public static bool Is(this string fieldTypeName, SPFieldType fieldType)
        {
            return string.Equals(fieldTypeName?.Trim(), fieldType.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
