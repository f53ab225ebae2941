/*
 * Marks a class as the retriever for a field type; a class may carry several such attributes, one
 * per field type string.
 */
using System;

namespace zenririx.CSOM.ColumnDataRetrievers
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class ColumnDataRetrieverAttribute : Attribute
    {
        private string _fieldType;

        public ColumnDataRetrieverAttribute(string fieldType)
        {
            this.FieldType = fieldType;
        }

        public string FieldType { get => _fieldType; protected set => _fieldType = value; }
    }
}
