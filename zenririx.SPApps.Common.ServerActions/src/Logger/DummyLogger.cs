/*
 * Logger that records nothing: every logging call, SetCurrentItem overload and Dispose does
 * nothing. StartExecution still returns a new SingleActionExecutionLog named after the action, so
 * callers always get a non-null log they can fill in and pass back to EndExecution.
 */
using zenririx.SPApps.Common.ServerActions.Logger;
using System;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Logger
{
    public class DummyLogger : IActionHistoryLogger, IDisposable
    {
        public void LogStarted()
        {
        }

        public void LogCompleted()
        {
        }

        public void LogFailed(Exception ex)
        {
        }

        public void LogFailed(string mainErrorMesssage, Exception ex)
        {
        }

        public void SetCurrentItem(System.Web.UI.WebControls.ListItem item)
        {
        }

        public ISingleActionExecutionLog StartExecution(string actionName)
        {
            return new SingleActionExecutionLog(actionName);
        }

        public void EndExecution(ISingleActionExecutionLog log)
        {
        }

        public void SetCurrentItem(ListItem item)
        {
        }
        public void Dispose()
        {
        }
    }
}
