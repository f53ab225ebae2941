/*
 * Sets the logger's current item on construction and clears it on disposal, so a using-block
 * brackets the logging done for one item.
 */
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions
{
    public class ItemExecutionLogScope : ExecutionLogScopeBase
    {

        public ItemExecutionLogScope(ListItem item, IActionHistoryLogger logger)
            : base(logger)
        {
            Logger.SetCurrentItem(item);
        }

        protected override void Dispose()
        {
            Logger.SetCurrentItem(null);
        }

    }
}
