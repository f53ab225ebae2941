/*
 * Groups optional delegates for the start, success and failure of a step; the success delegate
 * also receives the list item and a flag.
 */
using zenririx.SPApps.Common.ServerActions.Actions;
using Microsoft.SharePoint.Client;
using System;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    public class ExecuteActionsRunnerCallback
    {
        public Action<BaseActionData> ExecutionStarted { get; set; }
        public Action<BaseActionData, ListItem, bool> ExecutionSucceed { get; set; }
        public Action<BaseActionData, Exception> ExecutionFailed { get; set; }
    }
}
