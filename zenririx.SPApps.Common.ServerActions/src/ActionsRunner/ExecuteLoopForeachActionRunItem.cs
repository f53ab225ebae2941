/*
 * Runs a foreach loop action. It evaluates the iterating-array expression against the current list
 * item and copies the result into a fixed array. For each element it publishes a step output
 * (index, count, current item) and then runs the loop body in a new nested runner that shares the
 * run data. Each iteration gets its own numbered history log scope, and a failure marks that scope
 * failed before rethrowing. A result that can't be enumerated is logged and sent to telemetry
 * instead of being thrown.
 */
using zenririx.SPApps.Common.ServerActions.Actions.LoopForeach;
using zenririx.SPApps.Common.ServerActions.Actions;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using zenririx.SPApps.Common.ServerActions.Actions.Condition;
using zenririx.SPApps.Common.ServerActions.Actions.LoopUntil;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    public class ExecuteLoopForeachActionRunItem : ExecuteActionRunItem
    {
        /// <summary>
        /// Holds the element count once the array has been copied; each step output carries the
        /// same value as Count.
        /// </summary>
        private int? countItemsToExecute;

        public ExecuteLoopForeachActionRunItem(BaseActionData actionData, ExecuteActionsRunnerData runnerData, string parentActionHistory) : base(actionData, runnerData, parentActionHistory)
        { }

        public override async Task ExecuteAsync(bool executionAllowed)
        {
            var actionData = (LoopForeachActionData)this.actionData;
            if (executionAllowed)
            {
                // A blank expression counts as a finished loop with no iterations, reported as
                // successful.
                if (!string.IsNullOrWhiteSpace(actionData.IteratingArray))
                {
                    object iteratingArrayValueResult = await this.expressionsValuesManager.EvaluateLoopForeachArrayForListItemAsync(this.executionContext.ClientContext, this.item, actionData.IteratingArray);
                    IEnumerable iteratingArrayValue = iteratingArrayValueResult as IEnumerable;
                    // A null result also takes this path, and the message then shows no type name
                    // because of the ?. operator.
                    if (iteratingArrayValue == null)
                    {
                        var exceptionMessage = string.Format(e.qx(-1712621193), iteratingArrayValueResult?.GetType().ToString());
                        this.LogScope.MarkFailed(exceptionMessage);
                        // Reading the item id is guarded so telemetry is still sent if that read
                        // throws; in that case -1 is reported.
                        int itemId = -1;
                        try
                        {
                            itemId = this.item.Id;
                        }
                        catch (Exception) { };

                        TelemetryLogger.TrackException((exceptionMessage), new Dictionary<string, string>()
                        {
                            { e.qx(-1712621129), actionData.Title },
                            { e.qx(-1712595021), actionData.Id.ToString() },
                            { e.qx(-1712621152), actionData.IteratingArray },
                            { e.qx(-1712595908), string.Format(e.qx(-1712610980), itemId)},
                            { e.qx(-1712595927), this.executionContext.WebUrl},
                            { e.qx(-1712595878), this.executionContext.TenantId.ToString()}
                        }
                        );

                        // Leaves without HandleStarted or HandleSucceed, so this failure shows up
                        // only on the log scope and in telemetry, and the caller gets no
                        // exception.
                        return;
                    }
                    // Copying to an array fixes the count and indexing before the body runs. For
                    // example, 3 elements give iterations i = 0, 1, 2 with log scopes numbered 1
                    // to 3.
                    var iteratingArray = iteratingArrayValue.Cast<object>().ToArray();
                    countItemsToExecute = iteratingArray.Length;
                    LogScope.SetCustomMessage(string.Format(e.qx(-1712621117), countItemsToExecute));
                    this.HandleStarted(true);
                    var actions = actionData.Actions;
                    if (actions.Count > 0)
                    {
                        for (int i = 0; i < countItemsToExecute; i ++)
                        {
                            // Checked before each iteration, so a termination raised inside the
                            // body ends the loop after the current pass. The code after the loop
                            // still clears the output and reports success.
                            if (this.runnerData.IsFlowTerminated)
                            {
                                break;
                            }
                            using (var evaluationLogScope = new ActionExecutionLogScope(string.Format(e.qx(-1712620007), i + 1), this.historyLogger))
                            {
                                try
                                {
                                    var stepItem = iteratingArray[i];
                                    var outputStep = new ExecuteLoopForeachActionStepOutput()
                                    {
                                        Index = i,
                                        Count = countItemsToExecute,
                                        CurrentItem = stepItem,
                                    };
                                    // The output is replaced on every pass so that expressions in
                                    // the body read the current element and index.
                                    this.SetOutput(outputStep);

                                    ExecuteActionsRunner executeActionsRunner = new ExecuteActionsRunner(this.runnerData);
                                    var scopeName = string.Format(e.qx(-1712620019), i + 1, this.actionData.Title);
                                    await executeActionsRunner.RunAsync(actions, scopeName);
                                }
                                catch (ActionExecutionException executionException)
                                {
                                    // Adds the 1-based iteration label to the exception path so a
                                    // nested failure can be traced to its pass.
                                    executionException.AddToPath(string.Format(e.qx(-1712620007), i + 1));
                                    evaluationLogScope.MarkFailed();
                                    throw;
                                }
                                catch (OperationCanceledException) when (this.runnerData.CancellationToken.IsCancellationRequested)
                                {
                                    throw;
                                } 
                                catch (Exception)
                                {
                                    evaluationLogScope.MarkFailed();
                                    throw;
                                }
                            }
                        }
                        // Clears the step output after the last pass so the last element's values
                        // don't remain visible.
                        this.SetOutput(null);
                        this.HandleSucceed(true);
                    }
                    else
                    {
                        // With no body actions the array is still evaluated, but nothing iterates.
                        this.HandleSucceed(true);
                    }
                }
                else
                {
                    this.HandleSucceed(true);
                }
            }
            else
            {
                // A disallowed loop evaluates nothing and reports with false.
                this.HandleSucceed(false);
            }
        }
    }

    /// <summary>
    /// Per-iteration output shape: Index is zero-based, and Count is the total number of elements.
    /// </summary>
    class ExecuteLoopForeachActionStepOutput
    {
        public int Index { get; set; }
        public int? Count { get; set; }
        public object CurrentItem { get; set; }
    }
}
