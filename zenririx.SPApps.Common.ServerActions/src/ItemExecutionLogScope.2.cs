/*
 * Creating the scope sets the logger's current item, and disposing it sets the current item to
 * null, so a using block limits logging to that item.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions;

namespace zenririx.SPApps.Common.ServerActions
{
    public class ItemExecutionLogScope : ExecutionLogScopeBase
    {
        public ItemExecutionLogScope(ListItem item, IActionHistoryLogger logger)
            :base(logger)
        {
            this.Logger.SetCurrentItem(item);
        }

        /// <summary>
        /// Does the same as the base Dispose, clearing the current item.
        /// </summary>
        protected override void Dispose()
        {
            this.Logger.SetCurrentItem(null);
        }
    }
}
