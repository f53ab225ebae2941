/*
 * Action history logger whose members do nothing, for runs that need no logging.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerActions;
using System;
using System.Web.UI.WebControls;

namespace zenririx.SPApps.Common.ServerActions.Logger
{
    public class DummyLogger : IActionHistoryLogger, IDisposable
    {
        public DummyLogger() { }

        public void LogStarted() { }

        public void LogCompleted() { }

        public void LogFailed(Exception ex) { }

        public void LogFailed(string mainErrorMesssage, Exception ex) { }

        /// <summary>
        /// One SetCurrentItem overload takes a web controls ListItem and the one below takes a
        /// SharePoint client ListItem; both do nothing.
        /// </summary>
        public void SetCurrentItem(System.Web.UI.WebControls.ListItem item) { }

        /// <summary>
        /// StartExecution still returns a new SingleActionExecutionLog named after the action, so
        /// callers always get a log object to work with.
        /// </summary>
        public zenririx.SPApps.Common.ServerActions.ISingleActionExecutionLog StartExecution(string actionName) { return new SingleActionExecutionLog(actionName); }

        public void EndExecution(zenririx.SPApps.Common.ServerActions.ISingleActionExecutionLog log) { }

        public void SetCurrentItem(Microsoft.SharePoint.Client.ListItem item) { }


        public void Dispose() { }
    }
}
