/*
 * Base class for actions that call a Korto tenant. ExecuteActionAsync checks that the action data
 * carries a tenant URL and then hands the evaluation results to the subclass's
 * ExecuteKortoActionAsync. The list item is not passed on.
 */
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto
{
    public abstract class KortoActionBase : BaseAction
    {
        public KortoActionBase(BaseActionData actionData, ExecuteActionsRunnerData runnerData) : base(actionData, runnerData)
        {
        }

        protected abstract Task ExecuteKortoActionAsync(List<ExpressionEvaluationResult> evaluationResults);

        protected override async Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> evaluationResults)
        {
            // The cast requires ActionData to implement IKortoActionData, or it throws
            // InvalidCastException. A null or empty URL stops the action before any subclass work.
            if (string.IsNullOrEmpty(((IKortoActionData)ActionData).KortoTenantUrl))
                throw new Exception("Invalid Korto Tenant URL.");

            await ExecuteKortoActionAsync(evaluationResults);
        }
    }
}
