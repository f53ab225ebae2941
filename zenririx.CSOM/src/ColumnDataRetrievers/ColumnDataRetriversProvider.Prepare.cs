using Microsoft.SharePoint.Client;

using System.Collections.Generic;

namespace zenririx.CSOM.ColumnDataRetrievers
{
    public partial class ColumnDataRetriversProvider
    {
        /// <summary>
        /// Lets each new retriever queue its loads on the context.
        /// </summary>
        private void PrepareData(ClientContext context, List<IColumnDataRetriever> retrievers)
        {
            foreach (IColumnDataRetriever retriever in retrievers)
            {
                retriever.PrepareData(context);
            }
        }
    }
}
