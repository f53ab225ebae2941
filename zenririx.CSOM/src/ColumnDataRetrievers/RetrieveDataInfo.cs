/*
 * Carries the list id and field name that the provider passes to each retriever's constructor.
 */
using System;

namespace zenririx.CSOM.ColumnDataRetrievers
{
    public class RetrieveDataInfo
    {
        private Guid _listId;
        private string _fieldName;


        public RetrieveDataInfo() { }

        public Guid ListId { get => _listId; set => _listId = value; }
        public string FieldName { get => _fieldName; set => _fieldName = value; }
    }
}
