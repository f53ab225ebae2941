/*
 * Registers a converter class for a specific column name. The factory checks these names before
 * field types, and AllowMultiple lets one class cover several columns.
 */
using System;

namespace zenririx.CSOM.Normalizers
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class SPFieldValueByNameAttribute : Attribute
    {
        #region [ Public members ]

        public SPFieldValueByNameAttribute(string fieldName)
        {
            this.FieldName = fieldName;
        }
        public string FieldName { get; protected set; }

        #endregion
    }
}
