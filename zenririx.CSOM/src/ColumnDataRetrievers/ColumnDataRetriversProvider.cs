/*
 * Builds retrievers for a list's fields and caches them by field name, so GetFieldInfo can later
 * return each field's column info. Only retrievers created during the current call are returned
 * and passed to PrepareData.
 */
using Microsoft.SharePoint.Client;

using System;
using System.Collections.Generic;

namespace zenririx.CSOM.ColumnDataRetrievers
{
    public partial class ColumnDataRetriversProvider
    {
        private Dictionary<string, IColumnDataRetriever> retrieversPerFieldName;
        private ColumnDataRetrieversFactory retriversFactory;

        public ColumnDataRetriversProvider()
        {
            this.retrieversPerFieldName = new Dictionary<string, IColumnDataRetriever>();
            this.retriversFactory = new ColumnDataRetrieversFactory();
        }

        public List<IColumnDataRetriever> GetRetrivers(ClientContext context,
             List<string> fieldNames, List<string> fieldTypes, Guid listId)
        {
            List<IColumnDataRetriever> retrievers = new List<IColumnDataRetriever>();

            // fieldTypes is read in step with fieldNames and must be at least as long.
            for (int i = 0; i < fieldNames.Count; i++)
            {
                RetrieveDataInfo retrieveInfo = new RetrieveDataInfo()
                {
                    ListId = listId,
                    FieldName = fieldNames[i]
                };

                // Names already cached, including repeats within one call, are skipped. For
                // example, calling with A and B and then with B and C returns only C's retriever
                // the second time. The default dictionary comparer is case-sensitive.
                if (!this.retrieversPerFieldName.ContainsKey(retrieveInfo.FieldName))
                {
                    IColumnDataRetriever retriever = this.retriversFactory.
                        GetAddtitionalColumnInfoRetrieverByFieldType(fieldTypes[i], retrieveInfo);

                    this.retrieversPerFieldName.Add(fieldNames[i], retriever);
                    retrievers.Add(retriever);
                }
            }

            PrepareData(context, retrievers);

            return retrievers;
        }

        public String GetFieldInfo(String fieldName)
        {
            // An unknown field name throws KeyNotFoundException, so GetRetrivers must have handled
            // that name first.
            return this.retrieversPerFieldName[fieldName].GetColumnInfo();
        }
    }
}
