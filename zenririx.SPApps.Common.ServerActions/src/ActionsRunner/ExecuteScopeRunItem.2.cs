/*
 * Runs a scope action. Its child actions run inside a try block, so any error they raise is caught
 * instead of propagated. The outcome is stored as a ScopeActionOutputs object, and then either the
 * IsSuccessful or the HasFailed follow-up list runs under its own log scope. The scope itself
 * reports success whenever execution was allowed; a caught error only adds a warning.
 */
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.Condition;
using System;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner {
    /// <summary>
    /// <para>Exec. Scope action class</para>
    /// </summary>
    public class ExecuteScopeRunItem : ExecuteActionRunItem {
        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        public ExecuteScopeRunItem(BaseActionData actionData, ExecuteActionsRunnerData runnerData, string parentActionHistory) : base(actionData, runnerData, parentActionHistory) {
        }

        /// <summary>
        /// <para>Property: Action Data</para>
        /// </summary>
        protected new ScopeActionData actionData {
            get {
                // Hides the base field with a typed view and yields null when the stored data is
                // not ScopeActionData.
                return base.actionData as ScopeActionData;
            }
        }

        /// <summary>
        /// <para>Execute Action</para>
        /// </summary>
        public async override Task ExecuteAsync(bool executionAllowed) {
            HandleStarted(executionAllowed);
            var action = actionData;
            if(executionAllowed) {
                // These two stay false and empty unless the child run throws.
                bool executedWithError = false;
                string errorMessage = string.Empty;
                var runner = new ExecuteActionsRunner(runnerData);
                //catch error
                try {
                    // A null title is passed for the scope's own children, unlike the titled runs
                    // of the branch actions.
                    await runner.RunAsync(action.Actions, null);
                } catch(Exception ex) {
                    executedWithError = true;
                    // Only the message is kept; the exception itself is discarded.
                    errorMessage = ex.Message;
                }
                //set output
                var output = new ScopeActionOutputs(){
                    IsSuccessful = !executedWithError,
                    HasFailed = executedWithError,
                    ErrorMessage = errorMessage,
                    WarningMessages = LogScope.GetWarningMessages(),
                };
                // Set before RunSubActionsAsync, so the output is in place while the follow-up
                // actions run. IsSuccessful and HasFailed are always opposites.
                SetOutput(output);
                //custom status
                LogScope.SetCustomMessage($"Scope is successfully completed ({(executedWithError ? "actions were executed with errors" : "all actions executed without errors")})");
                //run sub actions
                await RunSubActionsAsync(output);
                // This check comes after the follow-up actions, so the warning is logged whether
                // or not they handled the error.
                if (executedWithError) {
                    //mark warning in case if error is handled by user in "hasFailed" sub action
                    LogScope.MarkWarning($"Error is catched and will be handled, error description was {errorMessage}");
                }
                // Reports success even after a caught error, because the failure was routed to the
                // HasFailed branch.
                HandleSucceed(true);
            }
            else {
                HandleSucceed(false);
            }
        }

        /// <summary>
        /// <para>Exec. Child actions (Async)</para>
        /// </summary>
        async Task RunSubActionsAsync(ScopeActionOutputs output) {
            var scopeAction = actionData;
            // Names the log scope from the outcome, for example "Backup/if failed" for a scope
            // titled Backup whose children threw. The scope is opened even when the chosen list is
            // empty.
            using (var scopeLogger = new ActionExecutionLogScope($@"{actionData.Title}/{(output.IsSuccessful ? "if successful" : "if failed")}", historyLogger)) {
                // A null or empty list runs nothing. Exceptions from these follow-up actions are
                // not caught here and propagate out of ExecuteAsync.
                var actions = output.IsSuccessful ? scopeAction.IsSuccessful : scopeAction.HasFailed;
                if(actions?.Count > 0) {
                    var runner = new ExecuteActionsRunner(runnerData);
                    var actionTitle = actionData.Title;
                    await runner.RunAsync(actions, actionTitle);
                }
            }
        }
    }

    /// <summary>
    /// <para>Exec. Scope action output object</para>
    /// </summary>
    public class ScopeActionOutputs {
        /// <summary>
        /// <para>Property: IsSuccessful</para>
        /// </summary>
        public bool IsSuccessful { get; set; }
        /// <summary>
        /// <para>Property: HasFailed</para>
        /// </summary>
        public bool HasFailed { get; set; }
        /// <summary>
        /// <para>Property: ErrorMessage</para>
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// <para>Property: WarningMessages</para>
        /// </summary>
        public string[] WarningMessages { get; set; }
    }
}
