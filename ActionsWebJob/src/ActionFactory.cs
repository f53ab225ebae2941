/*
 * Turns an ActionType into a new instance of the matching BaseAction subclass. The supported types
 * fall into four families: aggregations, metadata, calculated expressions and triggered actions,
 * each with its own init, delete, soft-delete and disable variants plus a recalculate or run step.
 * Every call builds a new object, so callers never share an action instance. A type with no case
 * here stops the caller with an exception rather than returning null.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions;
using zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations;
using zenririx.SPNotifications.ActionsWebJob.Actions.Expressions;
using zenririx.SPNotifications.ActionsWebJob.Actions.Metadata;
using zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Entities;
using System;

internal sealed class ActionFactory
{
    /// <summary>
    /// Returns a fresh action for the given type, for example ActionType.DisableMetadata yields a
    /// new DisableMetadataAction; a new enum member must get its own case or it falls through to
    /// the exception below.
    /// </summary>
    public BaseAction CreateAction(ActionType type)
    {
        switch (type)
        {
            case ActionType.InitAggregation:
                return new InitAggregationAction();
            case ActionType.DeleteAggregation:
                return new DeleteAggregationAction();
            case ActionType.SoftDeleteAggregation:
                return new SoftDeleteAggregationAction();
            case ActionType.DisableAggregation:
                return new DisableAggregationAction();
            case ActionType.RecalculateAggregation:
                return new RecalculateAggregationAction();
            case ActionType.InitMetadata:
                return new InitMetadataAction();
            case ActionType.RecalculateMetadataSource:
                return new RecalculateMetadataSourceAction();
            case ActionType.RecalculateMetadataTarget:
                return new RecalculateMetadataTargetAction();
            case ActionType.DeleteMetadata:
                return new DeleteMetadataAction();
            case ActionType.SoftDeleteMetadata:
                return new SoftDeleteMetadataAction();
            case ActionType.DisableMetadata:
                return new DisableMetadataAction();
            case ActionType.SoftDeleteCalculatedExpression:
                return new SoftDeleteCalculatedExpressionAction();
            case ActionType.DeleteCalculatedExpression:
                return new DeleteCalculatedExpressionAction();
            case ActionType.InitCalculatedExpression:
                return new InitCalculatedExpressionAction();
            case ActionType.RecalculateCalculatedExpression:
                return new RecalculateCalculatedExpressionAction();
            case ActionType.DisableCalculatedExpression:
                return new DisableCalculatedExpressionAction();
            case ActionType.InitTriggeredAction:
                return new InitTriggeredAction();
            case ActionType.RunTriggeredAction:
                return new RunTriggeredAction();
            case ActionType.DeleteTriggeredAction:
                return new DeleteTriggeredAction();
            case ActionType.SoftDeleteTriggeredAction:
                return new SoftDeleteTriggeredAction();
            case ActionType.DisableTriggeredAction:
                return new DisableTriggeredAction();
            // Reached for any ActionType value not listed above, including values cast from
            // integers outside the enum; throws a plain Exception whose message comes from
            // StringLookupCache.
            default:
                throw new Exception(StringLookupCache.Get(512883119));
        }
    }
}
