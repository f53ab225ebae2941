/*
 * Yields the error text for an action run: the scope's own line first, when its status is Error
 * and it has a message, then the error lines of each nested single-action log, produced lazily as
 * an iterator.
 */
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions
{
    public partial class ActionExecutionLogScope : ExecutionLogScopeBase
    {
        public IEnumerable<string> GetErrorMessages()
        {
            if (Status == LogType.Error && !string.IsNullOrEmpty(this.Message))
            {
                yield return Action + " [" + Message;
            }
            // Child logs that do not implement ISingleActionExecutionLog are skipped, and each
            // one's lines are flattened in order.
            foreach (var line in Actions.OfType<ISingleActionExecutionLog>().SelectMany(log => log.GetErrorMessages()))
            {
                yield return line;
            }
        }
    }
}
