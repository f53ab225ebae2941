/*
 * Loads a CalculatedExpression from the ExpressionId in the message data and queues one action for
 * it, linked to the expression through a CalculatedExpressionAction row. The lock is built from
 * the expression's target list URL, whereas aggregations use their source list URL.
 * GenericMessageHandler calls GetCalculation and then DoInternalWork, and saves the shared unit of
 * work afterwards.
 */
using System;
using System.Collections.Generic;
using zenririx.Common.Queue.Exceptions;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

// ReSharper disable CheckNamespace

namespace zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations
{
    using CalculatedExpressionAction = DataAccess.Entities.CalculatedExpression.CalculatedExpressionAction; // not 004's logger of the same name (global namespace)
    public class CalculatedExpressionMessageHandler : GenericMessageHandler<CalculatedExpression>
    {
        public override CalculatedExpression GetCalculation(Dictionary<string, object> data, UnitOfWork unitOfWork)
        {
            // "ExpressionId" is the key that RecalculateCalculatedExpressionDefinitionHandler
            // supplies; a missing or non-numeric value throws before any lookup.
            var expressionId = int.Parse(data["ExpressionId"].ToString());
            return unitOfWork.CalculatedExpressionRepository.GetByID(expressionId);
        }

        public override void DoInternalWork(CalculatedExpression expression, UnitOfWork unitOfWork)
        {
            var lockId = ActionIdentityProvider.GenerateLockId(expression.TenantId, expression.TargetListUrl);
            var actionHash = ActionIdentityProvider.GenerateHashForConfiguration(expression.Id, Type);

            // Nothing is added when the repository reports not-started actions for this hash (same
            // expression id and same Type), so repeated messages collapse into one pending action.
            if (!unitOfWork.ActionsRepository.HasNotStartedActions(actionHash))
            {
                var action = unitOfWork.ActionsRepository.Add(
                    expression.TenantId,
                    Type,
                    new[] { lockId },
                    actionHash);

                unitOfWork.CalculatedExpressionActionRepository.Insert(new CalculatedExpressionAction
                {
                    Action = action,
                    Expression = expression
                });
            }
        }

        public override TelemetryInfo GetTelemetryInfo(CalculatedExpression calculatedExpression, DateTime universalTime)
        {
            var telemetryInfo = base.GetTelemetryInfo(calculatedExpression, universalTime);
            // Adds the expression id so the limit-exceeded event shows which configuration hit the
            // limit.
            telemetryInfo.Properties.Add("CalculatedExpressionId", calculatedExpression.Id.ToString());
            return telemetryInfo;
        }
    }
}
