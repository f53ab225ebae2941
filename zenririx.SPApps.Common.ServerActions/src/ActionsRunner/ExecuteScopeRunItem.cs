/*
 * Runs a scope action. Its child actions run in a nested runner, and any exception other than a
 * requested cancellation is caught and turned into scope outputs instead of propagating. The
 * outputs are published and then drive an end branch: IsSuccessful actions after a clean run,
 * HasFailed actions after an error. That branch is skipped when the flow has been terminated. The
 * item reports success even when the body failed, and the error becomes a warning on its log
 * scope.
 */
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerActions.Actions.Condition;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Threading;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    public class ExecuteScopeRunItem : ExecuteActionRunItem
    {
        /// <summary>
        /// Hides the base field with a typed view; the value is null if the action data isn't a
        /// ScopeActionData.
        /// </summary>
        protected new ScopeActionData actionData =>
            base.actionData as ScopeActionData;
        public ExecuteScopeRunItem(BaseActionData actionData, ExecuteActionsRunnerData runnerData, string parentActionHistory) 
            : base(actionData, runnerData, parentActionHistory) { }
        public override async Task ExecuteAsync(bool executionAllowed)
        {
            this.HandleStarted(executionAllowed);
            var actionData = this.actionData;
            if (!executionAllowed)
            {
                this.HandleSucceed(false);
                return;
            }
            var action = new ExecuteActionsRunner(this.runnerData);
            bool hasError = false;
            string errorMessage = string.Empty;
            try
            {
                // The child actions run with a null scope name, while the end branches pass the
                // scope's title.
                await action.RunAsync(actionData.Actions, null);
            }
            catch (OperationCanceledException) when (this.runnerData.CancellationToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                hasError = true;
                errorMessage = ex.Message;
            }

            // IsSuccessful and HasFailed are always opposites; warnings are collected from this
            // item's log scope at this point.
            var output = new ScopeActionOutputs()
            {
                IsSuccessful = !hasError,
                HasFailed = hasError,
                ErrorMessage = errorMessage,
                WarningMessages = this.LogScope.GetWarningMessages()
            };
            // The outputs are set before the end branch runs, so its actions can read whether the
            // scope failed.
            this.SetOutput(output);

            this.LogScope.SetCustomMessage(string.Format(e.qx(-1712619971), hasError ? e.qx(-1712619966) : e.qx(-1712619937)));
            if (!this.runnerData.IsFlowTerminated)
            {
                await ExecuteScopeEnd(output);
            }
            if (hasError)
            {
                // The body error is added as a warning only after the end branch has run.
                this.LogScope.MarkWarning(e.qx(-1712619918) + errorMessage);
            }
            this.HandleSucceed(true);
        }

        /// <summary>
        /// Runs the end branch that matches the outcome inside a log scope named after the scope
        /// and outcome; exceptions thrown by that branch are not caught here.
        /// </summary>
        private async Task ExecuteScopeEnd(ScopeActionOutputs scopeOutputs)
        {
            var actionData = this.actionData;
            using (var evaluationLogScope = new ActionExecutionLogScope(string.Format(e.qx(-1712619857), this.actionData.Title, scopeOutputs.IsSuccessful ? e.qx(-1712619835) : e.qx(-1712619820)), this.historyLogger))
            {
                var actionsToExecute = scopeOutputs.IsSuccessful ? actionData.IsSuccessful : actionData.HasFailed;
                if (actionsToExecute != null && actionsToExecute.Count > 0)
                {
                    ExecuteActionsRunner executeActionsRunner = new ExecuteActionsRunner(this.runnerData);
                    var scopeName = this.actionData.Title;
                    await executeActionsRunner.RunAsync(actionsToExecute, scopeName);
                }
            }
        }
    }

    public class ScopeActionOutputs
    {
        public bool IsSuccessful { get; set; }
        public bool HasFailed { get; set; }
        public string ErrorMessage { get; set; }
        public string[] WarningMessages { get; set; }
    }
}
