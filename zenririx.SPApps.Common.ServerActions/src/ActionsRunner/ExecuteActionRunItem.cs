/*
 * Runs one action step against a SharePoint list item. RunAsync starts a timer, then the step's
 * optional condition is evaluated; if it holds, an executor is built from the action data, its
 * expressions are evaluated for the item and it executes with the results. A log scope opened
 * around the step is shared with the Handle methods, which mark it skipped or failed. A failure is
 * wrapped into ActionExecutionException with a root-cause message, or, if it already has that
 * type, gets this step's title added to its path, and is rethrown. SetOutput and GetOutput
 * exchange step outputs through the run's shared context data.
 */
using zenririx.SPApps.Common.ServerActions.Actions;
using System;
using System.Linq;
using Microsoft.SharePoint.Client;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerUtilities.Monitor;
using zenririx.SPApps.Common.ServerActions.Models;
using zenririx.SPApps.Common.ServerActions.Managers;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.ActionsRunner
{
    public class ExecuteActionRunItem
    {        
        protected BaseActionData actionData { get; set; }
        protected string parentActionHistory { get; set; }
        protected EvaluatePlaceholderModel evaluatePlaceholderModel { get; set; }
        protected ExecutionContext executionContext { get; set; }
        protected ListItem item { get; set; }
        protected ExecuteActionsRunnerData runnerData { get; set; }
        protected IActionHistoryLogger historyLogger { get; set; }
        protected ActionsDataExpressionValuesManager expressionsValuesManager { get; set; }
        protected ActionsExecutionContextData contextData { get; set; }
        protected TimeMonitor timeMonitor { get; set; }

        /// <summary>
        /// Copies the shared services out of runnerData; runnerData and its
        /// EvaluatePlaceholderModel must not be null, because the item is read from the latter
        /// here.
        /// </summary>
        public ExecuteActionRunItem(BaseActionData actionData, ExecuteActionsRunnerData runnerData, string parentActionHistory = null)
        {
            this.timeMonitor = new TimeMonitor();
            this.actionData = actionData;
            this.parentActionHistory = parentActionHistory;
            this.runnerData = runnerData;
            this.expressionsValuesManager = runnerData.ExpressionsValuesManager;
            this.contextData = runnerData.ContextData;
            this.historyLogger = runnerData.HistoryLogger;
            this.executionContext = runnerData.ExecutionContext;
            this.evaluatePlaceholderModel = runnerData.EvaluatePlaceholderModel;
            this.item = this.evaluatePlaceholderModel.Item;
        }

        /// <summary>
        /// Starts timeMonitor before any evaluation; exceptions from the step are not caught here
        /// and reach the caller.
        /// </summary>
        public async Task RunAsync()
        {
            timeMonitor.Start();
            await this.RunConditionAndExecuteAsync();
        }

        /// <summary>
        /// Assigned only inside the using block of RunConditionAndExecuteAsync, so HandleSucceed
        /// and HandleFailed must be called within that block.
        /// </summary>
        protected ActionExecutionLogScope LogScope { get; private set; }

        protected async Task RunConditionAndExecuteAsync()
        {
            using (this.LogScope = new ActionExecutionLogScope(actionData.Title, this.historyLogger))
            {
                try
                {
                    var executionAllowed = true;
                    // A null, empty or whitespace condition lets the step run; otherwise the
                    // condition decides, evaluated against the item.
                    if (!string.IsNullOrWhiteSpace(actionData.Condition))
                    {
                        executionAllowed = await this.expressionsValuesManager.EvaluateConditionForListItemAsync(this.executionContext.ClientContext, item, actionData.Condition);                       
                    }
                    // Called even when the condition is false, so the step is still recorded, as
                    // skipped.
                    await this.ExecuteAsync(executionAllowed);
                }
                catch (Exception error)
                {
                    // An ActionExecutionException comes from a nested step. This step's title is
                    // added to its path and the same exception is rethrown, so each enclosing run
                    // item extends the path again on the way up.
                    var actionExecutionError = error as ActionExecutionException;
                    if (actionExecutionError != null)
                    {
                        actionExecutionError.AddToPath(actionData.Title);
                        this.HandleFailed(actionExecutionError);                        
                        throw;
                    }

                    // Extract root cause details for better error information
                    var rootCauseDetails = this.ExtractRootCauseDetails(error);
                    // Any other error is wrapped once, with the original kept as inner exception,
                    // so enclosing steps take the branch above.
                    var newError = new ActionExecutionException(actionData.Title, rootCauseDetails, error);
                    this.HandleFailed(newError);
                    throw newError;
                }
            }
        }

        /// <summary>
        /// Virtual so derived run items can change how a step executes; an override still has to
        /// call HandleSucceed for a skipped step to be marked.
        /// </summary>
        public virtual async Task ExecuteAsync(bool executionAllowed)
        {
            this.HandleStarted(executionAllowed);
            if (executionAllowed) 
            {
                var action = this.actionData.GetExecutor(this.runnerData);
                var expressions = action.GetActionExpressions();
                // The executor never sees raw expressions, only the results of evaluating them for
                // the current item.
                var evaluationResults = await this.expressionsValuesManager.EvaluateActionExpressionsForListItemAsync(this.executionContext.ClientContext, item, expressions);
                await action.ExecuteAsync(item, evaluationResults.ExpressionsEvaluationResults);                
                action = null;
            }
            this.HandleSucceed(executionAllowed);
        }

        protected void HandleStarted(bool executionAllowed)
        {
        }

        /// <summary>
        /// Only a skipped step changes the scope here; a step that ran leaves the scope as it is.
        /// </summary>
        protected void HandleSucceed(bool executionAllowed)
        {
            if (!executionAllowed) 
            {
                LogScope.MarkSkipped();
            }
        }

        protected void HandleFailed(Exception exception)
        {           
            LogScope.MarkFailed(this.BuildHistoryErrorMessage(exception));
        }

        /// <summary>
        /// With more than one title in the path, the titles are joined with " -&gt; " and appended
        /// after " | Path: "; with one title only the failed step and its details appear. The named
        /// step is the one that failed, which may be nested. Any other exception uses this step's
        /// title and its own message.
        /// </summary>
        protected string BuildHistoryErrorMessage(Exception exception)
        {            
            var currentActionError = exception as ActionExecutionException;
            if (currentActionError != null) 
            {
                var pathString = string.Join(" -> ", currentActionError.Path);
                if (currentActionError.Path.Count > 1)
                {
                    return "Action [" + currentActionError.FailedActionTitle + "] failed: " + currentActionError.Details + " | Path: " + pathString;
                }
                else 
                {
                    return "Action [" + currentActionError.FailedActionTitle + "] failed: " + currentActionError.Details;
                }                
            }          
            return "Action [" + this.actionData.Title + "] failed: " + exception.Message;
        }

        /// <summary>
        /// Prefers text from the inner exception: the part between "url: '" and the next comma,
        /// else the rest of the first line holding "Status Text: ", else the whole inner message
        /// plus any second-level one. Example: inner message "Error\nStatus Text: Not Found" gives
        /// "Not Found.".
        /// </summary>
        protected string ExtractRootCauseDetails(Exception exception)
        {
            string rootCauseDetails = null;
            
            // Check if there's an inner exception with more details
            if (exception.InnerException != null)
            {
                // Try to extract the URI part from the inner exception message
                var uriMessage = exception.InnerException.Message;
                var uriStartKey = "url: '";
                var uriStartIndex = uriMessage.IndexOf(uriStartKey);
                var key = "Status Text: ";
                var index = exception.InnerException.Message.IndexOf(key);                
                if (uriStartIndex != -1)
                {
                    // If no comma follows the url key, nothing is extracted and the whole inner
                    // message is used below; the Status Text search is not tried in that case.
                    var uriEndIndex = uriMessage.IndexOf(',', uriStartIndex);
                    if (uriEndIndex != -1)
                    {
                        var entityStartIndex = uriStartIndex + uriStartKey.Length;
                        rootCauseDetails = uriMessage.Substring(entityStartIndex, uriEndIndex - entityStartIndex);
                    }
                }
                else if (index != -1)
                {
                    var lines = exception.InnerException.Message.Split('\n');          
                    foreach (var line in lines)
                    {
                        if (line.IndexOf(key) != -1)
                        {
                            rootCauseDetails = line.Replace(key, string.Empty);
                            break;
                        }
                    }                    
                }
                if (string.IsNullOrEmpty(rootCauseDetails))
                {
                    // Use the first inner exception message
                    rootCauseDetails = exception.InnerException.Message;
                    
                    // If deeper inner exception exists, append its details
                    if (exception.InnerException.InnerException != null)
                    {
                        rootCauseDetails += " | Cause: " + exception.InnerException.InnerException.Message;
                    }
                }
            }
            
            // Fallback to original exception message
            if (string.IsNullOrEmpty(rootCauseDetails))
            {
                rootCauseDetails = exception.Message;
            }
            
            // Clean up and format
            if (!string.IsNullOrEmpty(rootCauseDetails))
            {
                // Ensure it ends with a period for consistency
                if (!rootCauseDetails.EndsWith("."))
                {
                    rootCauseDetails += ".";
                }
            }            
            return rootCauseDetails.Trim();
        }       
        
        /// <summary>
        /// Stores the public instance properties of outputs as a name-to-value dictionary under the
        /// step's InternalName; for example, an object with Id = 5 is stored as {Id: 5}. Null is
        /// stored as null, and a step without InternalName stores nothing.
        /// </summary>
        protected void SetOutput(object outputs) 
        {
            if (!string.IsNullOrEmpty(actionData.InternalName))
            {                              
                if (outputs == null)
                {
                    runnerData.ContextData.ActionsOutput.setValue(actionData.InternalName, null);
                }
                else {                    
                    var keyValueMap = outputs.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).ToDictionary(x => x.Name, x => x.GetValue(outputs));
                    runnerData.ContextData.ActionsOutput.setValue(actionData.InternalName, keyValueMap);
                }  
            }
        }

        /// <summary>
        /// Reads another step's output by its InternalName from the same context data, with null
        /// given as the fallback.
        /// </summary>
        public object GetOutput(string actionName)
        {
            return runnerData.ContextData.ActionsOutput.getValue(actionName, null);
        }
    }
}
