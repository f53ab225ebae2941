/*
 * Records the client context, data source and placeholder provider that were active where a Loop
 * placeholder was prepared. Loop.Parent uses this record to evaluate placeholders against the
 * enclosing level.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext
{
    public class LoopParentExpressionContextData
    {
        public ExpressionDataSource DataSource { get; set; }
        public ClientContext Context { get; set; }
        public PlaceHoldersContextsProvider PlaceHoldersProvider { get; set; }
        /// <summary>
        /// Counts parent links down the chain. A loop whose data source has no parent data is level
        /// 0, a loop inside it is level 1, and so on. DataSource must be set before Level is read.
        /// </summary>
        public int Level
        {
            get
            {
                if (DataSource.LoopParentExpressionContextData != null)
                {
                    return DataSource.LoopParentExpressionContextData.Level + 1;
                }
                else
                    return 0;
            }
        }
    }
}
