using Microsoft.SharePoint.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using zenririx.Common.ServiceData;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPApps.Common.ServerAPI.DTO.SM;

namespace zenririx.SPApps.Common.ServerActions
{
    /// <summary>
    /// Interface for checking if there exist any audit options for item being processed with discovered actions
    /// </summary>
    public interface IActionListItemsVersionHandler
    {
        /// <summary>
        /// Update item fields values...
        /// </summary>
        /// <param name="item"></param>
        /// <param name="list"></param>
        void SaveListItemVersionValue(ListItem item, List list);
    }

    /// <summary>
    /// Interface for executing process evaluation
    /// </summary>
    public interface IProcessEvaluation
    {
        /// <summary>
        /// Called after model evaluation
        /// </summary>
        /// <param name="item"></param>
        /// <param name="evaluationResults">Contains evaluation results and also holds data what exactly has been evaluated. Useful in describing differences</param>
        void OnEvaluated(ListItem item, List<ServerExpressions.ExpressionEvaluationResult> evaluationResults);
    }

    /// <summary>
    /// Execution data and real time execution logger
    /// </summary>
    public interface IActionHistoryLogger : IDisposable
    {
        /// <summary>
        /// Indicate execution started
        /// </summary>
        void LogStarted();

        /// <summary>
        /// Indicate execution completed
        /// </summary>
        void LogCompleted();

        /// <summary>
        /// Indicate failure during execution
        /// </summary>
        /// <param name="ex"></param>
        void LogFailed(Exception ex);

        /// <summary>
        /// Indicate failure during execution
        /// </summary>
        /// <param name="mainErrorMesssage"></param>
        /// <param name="ex"></param>
        void LogFailed(string mainErrorMesssage, Exception ex);

        /// <summary>
        /// Set current item as the one executed by runner
        /// </summary>
        /// <param name="item"></param>
        void SetCurrentItem(ListItem item);

        /// <summary>
        /// Invoke indication an action is about to execute
        /// </summary>
        /// <param name="actionName"></param>
        ISingleActionExecutionLog StartExecution(string actionName);

        /// <summary>
        /// Invoke indication an action completed
        /// </summary>
        /// <param name="log"></param>
        void EndExecution(ISingleActionExecutionLog log);
    }

    /// <summary>
    /// Actions holds the logs of nested actions that run under this one.
    /// </summary>
    public interface ISingleActionExecutionLog
    {
        string Action { get; set; }

        LogType Status { get; set; }

        string Message { get; set; }

        DateTime Start { get; set; }

        DateTime End { get; set; }

        /// <summary>
        /// Only a getter is declared, so implementations own the list and callers add to it instead
        /// of replacing it.
        /// </summary>
        IList Actions { get; }
    }
    public interface IActionExecutionExternalDataProvider
    {
        Task<ServiceResponse<UpdateAPIDeploymentActionResponseDTO>> UpdateAPIDeploymentActionAsync(UpdateAPIDeploymentActionRequestDTO model);
    }
}
