/*
 * Runs a loop-foreach action. It evaluates the action's IteratingArray expression against the
 * current item, turns the result into an array, and runs the child actions once per element. Each
 * pass gets its own log scope, its own ExecuteActionsRunner over the shared runner data, and a
 * step output describing the current element. A result that is not a collection is marked as
 * failed in the log and sent to telemetry rather than thrown. A failure inside an iteration is
 * rethrown and ends the loop.
 */
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.LoopForeach;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner {
    /// <summary>
    /// <para>Exec. Loop foreach action class</para>
    /// </summary>
    public class ExecuteLoopForeachActionRunItem : ExecuteActionRunItem {
        /// <summary>
        /// Null until the expression yields a collection; it then holds the element count, which is
        /// logged and copied into each iteration's output.
        /// </summary>
        int? IterationsCount = null;

        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        public ExecuteLoopForeachActionRunItem(BaseActionData actionData, ExecuteActionsRunnerData runnerData, string parentActionHistory) : base(actionData, runnerData, parentActionHistory) {
        }

        /// <summary>
        /// <para>Execute action</para>        
        /// </summary>
        public override async Task ExecuteAsync(bool executionAllowed) {
            // A direct cast, so an actionData of any other type throws InvalidCastException here.
            var loopForeachAction = (LoopForeachActionData)actionData;
            if(executionAllowed) {
                if(!string.IsNullOrWhiteSpace(loopForeachAction.IteratingArray)) {
                    //evaluate expression
                    var exprEvalueationResult = await expressionsValuesManager.EvaluateLoopForeachArrayForListItemAsync(executionContext.ClientContext, item, loopForeachAction.IteratingArray);
                    // Any IEnumerable is accepted. A null result fails this pattern and goes to
                    // the error branch below.
                    if(exprEvalueationResult is System.Collections.IEnumerable elements) {
                        // Materialising once gives a fixed length and indexed access. For example,
                        // three elements give IterationsCount 3 and iterations numbered 1 to 3.
                        var iterationItems = elements.Cast<object>().ToArray(); //convert to array
                        IterationsCount = iterationItems.Length;
                        LogScope.SetCustomMessage($"Loop is set to {IterationsCount} times.");
                        HandleStarted(true);
                        var loopActions = loopForeachAction.Actions;
                        if (loopActions.Count > 0) {
                            for(int i = 0; i < iterationItems.Length; i++) {
                                // The scope name is 1-based, so the first pass is logged as
                                // "Iteration 1" while its output Index is 0.
                                using(var itemScope = new ActionExecutionLogScope($"Iteration {i + 1}", historyLogger)) {
                                    //set output to make current item visible in action configuration ui
                                    var output = new ExecuteLoopForeachActionStepOutput() {
                                        Index = i,
                                        Count = IterationsCount,
                                        CurrentItem = iterationItems[i]
                                    };
                                    // Replaced on every pass. In the second of three iterations
                                    // the output is Index 1, Count 3, and CurrentItem set to the
                                    // second element.
                                    SetOutput(output);
                                    // A fresh runner per iteration, built from the same runnerData
                                    // as the enclosing runner.
                                    var iterationRunner = new ExecuteActionsRunner(runnerData);
                                    try {
                                        var actionTitle = $"Iteration {i + 1} of {actionData.Title} action";
                                        await iterationRunner.RunAsync(loopActions, actionTitle);
                                    } catch(ActionExecutionException aex) {
                                        // Adds the iteration to the exception's path and marks the
                                        // scope failed. The bare throw keeps the stack, stops the
                                        // loop, and skips the output reset and HandleSucceed
                                        // below.
                                        aex.AddToPath($"Iteration {i + 1}");
                                        itemScope.MarkFailed();
                                        throw;
                                    } catch(Exception) {
                                        // Other exceptions get the same failed mark but no path
                                        // entry.
                                        itemScope.MarkFailed();
                                        throw;
                                    }
                                }
                            }
                            SetOutput(null); //reset output to prevent unclean action history vision
                            HandleSucceed(true); //mark action with success, currently, internal actions results are not used to determine this actions is successful or fails
                        }
                        else {
                            HandleSucceed(true); //mark action with success, currently, internal actions results are not used to determine this actions is successful or fails
                         }
                    }
                    else {
                        // A null result prints an empty type name. This branch never calls
                        // HandleStarted or HandleSucceed, and the method returns normally.
                        string errorMessage = $@"Invalid results for loop for each array source expression. Expected collection, but expression results were '{exprEvalueationResult?.GetType().ToString()}'";
                        LogScope.MarkFailed(errorMessage);
                        // Stays -1 in the telemetry when reading item.Id throws.
                        int itemId = -1;
                        try {
                            itemId = item.Id;
                        }
                        catch(Exception) { } //item id is usually not accessible
                        TelemetryLogger.TrackException(errorMessage, new Dictionary<string, string>()
                        {
                            {  "loopActionConfigTitle", loopForeachAction.Title },
                            {  "loopActionConfigId", loopForeachAction.Id.ToString() },
                            {  "iteratingArray", loopForeachAction.IteratingArray },
                            {  "itemId", $"{itemId}" },
                            {  "webUrl",  executionContext.WebUrl },
                            {  "tenantId",  executionContext.TenantId.ToString() }
                        });
                    }
                }
                else {
                    HandleSucceed(true); //no iterating primary expression defined
                }
            }
            else {
                // When execution is not allowed, the expression is never evaluated.
                HandleSucceed(false);
            }
        }
    }

    /// <summary>
    /// <para>Exec. Loop foreach action output object</para>
    /// </summary>
    class ExecuteLoopForeachActionStepOutput {
        /// <summary>
        /// <para>Property: Index</para>
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// <para>Property: Count</para>
        /// </summary>
        public int? Count { get; set; }
        /// <summary>
        /// <para>Property: CurrentItem</para>
        /// </summary>
        public object CurrentItem { get; set; }
    }
}
