/*
 * Builds the log lines for an action run: on failure with a message, one line prefixed by the
 * action, then every message from nested single-action logs, yielded lazily.
 */
using zenririx.Common.ServiceData.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions
{
    public partial class ActionExecutionLogScope : ExecutionLogScopeBase
    {
        protected override IEnumerable<string> GetContent()
        {
            if (Status == LogType.failed && !string.IsNullOrEmpty(Message))
            {
                yield return Action + ": " + Message;
            }
            // Entries that are not ISingleActionExecutionLog are skipped, and their messages are
            // left out.
            foreach (var item in Actions.OfType<ISingleActionExecutionLog>().SelectMany(action => action.Messages))
            {
                yield return item;
            }
        }
    }
}
