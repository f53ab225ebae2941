using System;

namespace zenririx.CSOM.Normalizers
{
    /// <summary>
    /// Registers a converter class under one or more field type names; not inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class SPFieldValueTypeAttribute : Attribute
    {

        #region [ Public members ]

        public SPFieldValueTypeAttribute(string fieldType)
        {
            FieldType = fieldType;
        }

        public string FieldType { get; protected set; }

        /// <summary>
        /// The registered field type name, read under its other name.
        /// </summary>
        public string SPFieldValueType
        {
            get { return FieldType; }
        }

        /// <summary>
        /// The same name as 019's FieldsPlaceHoldersFactory reads it.
        /// </summary>
        public string FieldTypeString => FieldType;

        #endregion
    }
}
