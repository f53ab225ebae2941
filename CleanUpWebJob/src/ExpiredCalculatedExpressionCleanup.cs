/*
 * Finds finished calculated-expression actions that pass IsCleanupCandidate and IsOlderThan
 * against a cutoff one day back, and for each one loads its expression. An expression that is
 * active and for which ShouldDelete returns true gets a full delete message queued. ShouldDelete
 * builds a client context for the expression, loads the field names of its target list through
 * GetFieldName, and checks the field names parsed from the expression text with IsMissingField.
 * Telemetry records the candidate action ids before the loop, and the count and type:id pairs of
 * queued deletions after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.WebJob.QueueMessages.Providers;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;
using CalculatedExpression = zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression.CalculatedExpression;
using Field = Microsoft.SharePoint.Client.Field;

/// <summary>
/// Removes calculated expressions whose target list no longer holds all fields they refer to.
/// </summary>
internal sealed partial class ExpiredCalculatedExpressionCleanup : CleanupJobBase
{
    public override void Run(UnitOfWork unitOfWork)
    {
        // The cutoff is the current UTC time minus 24 hours, so a run at noon UTC passes noon of
        // the previous day to IsOlderThan.
        var cutoff = DateTime.UtcNow.AddDays(-1);
        List<Action> finishedActions = unitOfWork.ActionsRepository.GetByStatusAndActionTypes(
            ActionStatus.Finished,
            new List<ActionType> { ActionType.CalculatedExpression });

        // ToArray evaluates the filters once, so the logged count, the logged ids and the loop all
        // use the same set of actions.
        var actions = finishedActions
            .Where(action => IsCleanupCandidate(action))
            .Where(action => IsOlderThan(action, cutoff))
            .ToArray();

        TelemetryLogger.TrackEvent("CleanUpWebJob.ExpiredCalculatedExpressionActions", new Dictionary<string, string>
        {
            { "ActionsCount", actions.Length.ToString() },
            { "ActionIds", "[" + string.Join(", ", actions.Select(action => action.Id)) + "]" }
        }, null);

        var deletedExpressions = string.Empty;
        var deletedCount = 0;
        foreach (var action in actions)
        {
            // Each action has its own try block, so a failing lookup or list load is logged with
            // its ActionId and the remaining actions are still processed.
            try
            {
                var expression = unitOfWork.CalculatedExpressionActionRepository.GetExpressionByActionId(action.Id);
                // A missing expression, or one already flagged NeedToDelete or Disabled, is
                // skipped before ShouldDelete runs, so no client context is opened for it.
                if (expression != null && !expression.NeedToDelete && !expression.Disabled && ShouldDelete(expression))
                {
                    var message = new CalculatedExpressionsMessageProvider(expression).GetDeleteMessage(DeleteMethodType.Full);
                    // This method only enqueues the delete message and does not remove the
                    // expression itself.
                    new QueueMessageSender().AddToQueue(message);
                    // Each deletion appends "type:id;", so two deletions produce two
                    // semicolon-terminated pairs in one string.
                    deletedExpressions += string.Format("{0}:{1};", expression.Type, expression.Id);
                    deletedCount++;
                }
            }
            catch (Exception ex)
            {
                TelemetryLogger.TrackException(ex, new Dictionary<string, string>
                {
                    { "ActionId", action.Id.ToString() }
                });
            }
        }

        // This event is sent even when nothing was queued, with DeletedCount "0" and an empty
        // list.
        TelemetryLogger.TrackEvent("CleanUpWebJob.ExpiredCalculatedExpressionsDeleted", new Dictionary<string, string>
        {
            { "DeletedCount", deletedCount.ToString() },
            { "DeletedExpressions", deletedExpressions }
        }, null);
    }

    private bool ShouldDelete(CalculatedExpression expression)
    {
        var context = new ClientContextProvider(expression, true).GetContext();
        List<Field> fields = new ListDataProvider(expression.TargetListId, context).LoadListFields();
        var fieldNames = fields.Select(field => GetFieldName(field)).ToList();

        var placeHolderLoader = new FieldPlaceHolderLoader();
        placeHolderLoader.PrepareFieldPlaceHolders(expression.Expression);
        // Any stops at the first missing field name. An expression with no field names yields
        // false and is kept.
        return placeHolderLoader.GetAllFieldsFromExpression().Any(fieldName => IsMissingField(fieldNames, fieldName));
    }
}
