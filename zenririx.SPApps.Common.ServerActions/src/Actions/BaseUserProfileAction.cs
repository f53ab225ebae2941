/*
 * Serves as the base for actions that work on a user profile. When the inherited run reaches an
 * item, the evaluation results are turned into a string-keyed dictionary and handed to the
 * subclass's profile step.
 */
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions
{
    public abstract class BaseUserProfileAction : BaseAction
    {
        public BaseUserProfileAction(BaseActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
        }

        /// <summary>
        /// The list item is not passed on, so only the evaluation results reach the subclass.
        /// </summary>
        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            Dictionary<string, ExpressionEvaluationResult> evaluationResultModel = GetEvaluationResultModel(evaluationResults);
            await ExecuteUserProfileActionAsync(evaluationResultModel);
        }

        /// <summary>
        /// Subclasses do the profile work here and read each value from the dictionary by its key.
        /// </summary>
        protected abstract Task ExecuteUserProfileActionAsync(Dictionary<string, ExpressionEvaluationResult> evaluationResultModel);
    }
}
