/*
 * Fallback retriever that queues no loads and reports an empty string; typed retrievers derive
 * from it and override both methods.
 */
using Microsoft.SharePoint.Client;

using System;

namespace zenririx.CSOM.ColumnDataRetrievers
{
    public class ColumnDataRetrieverBase : IColumnDataRetriever
    {
        protected RetrieveDataInfo RetrieveInfo;

        public ColumnDataRetrieverBase(RetrieveDataInfo info)
        {
            RetrieveInfo = info;
        }

        /// <summary>
        /// Returns false and queues nothing on the context.
        /// </summary>
        public virtual bool PrepareData(ClientContext context)
        {
            return false;
        }

        public virtual string GetColumnInfo()
        {
            return String.Empty;
        }
    }
}
