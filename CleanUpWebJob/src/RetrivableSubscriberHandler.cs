/*
 * Declares accessors that load and save notification entities by source id, each tagged through
 * the ActionTypes attribute with the action types it covers. CalculationLoader and
 * TriggeredActionStore read and update calculated expressions and triggered actions through the
 * unit of work's repositories. TriggeredActionHandler supplies the configuration lookup and the
 * change-log read for the HTTP trigger action types.
 */
using System;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

/// <summary>
/// Maps a key to the configuration accessor for entities of type TEntity.
/// </summary>
internal abstract class ActionHandlerFactoryBase<TKey, TEntity>
{
    public abstract ConfigurationAccessorBase<TEntity> GetHandler(TKey key);
}

[ActionTypes(new[] { ActionType.CalculatedColumn, ActionType.EmptyCalculatedColumn, ActionType.CalculateFileOrFolderLink, ActionType.CalculateFileOrFolderLinkMultipleSites, ActionType.CalculatedColumnMultipleSites })]
internal sealed class CalculationLoader : NotificationHandler<CalculationBase>
{
    // The id is parsed with Convert.ToInt32, so non-numeric text throws FormatException and null
    // becomes 0.
    public override CalculationBase Retrieve(UnitOfWork unitOfWork, string sourceId)
    {
        return unitOfWork.CalculatedExpressionActionRepository.GetExpressionByActionId(Convert.ToInt32(sourceId));
    }

    // The as cast hands Update a null when t is not a CalculatedExpression.
    protected override void Save(UnitOfWork unitOfWork, CalculationBase t)
    {
        unitOfWork.CalculatedExpressionRepository.Update(t as CalculatedExpression);
    }

}

[ActionTypes(new[] { ActionType.HttpTrigger, ActionType.EmptyHttpTrigger, ActionType.HttpFileTrigger, ActionType.HttpFileTriggerMultipleSites, ActionType.HttpTriggerMultipleSites })]
internal sealed class TriggeredActionStore : NotificationHandler<TriggeringActionBase>
{
    public override TriggeringActionBase Retrieve(UnitOfWork unitOfWork, string sourceId)
    {
        // Parses sourceId the same way as CalculationLoader, so the same FormatException and
        // null-to-0 rules apply.
        return unitOfWork.TriggeredActionActionsRepository.GetTriggeredActionByActionId(Convert.ToInt32(sourceId));
    }

    protected override void Save(UnitOfWork unitOfWork, TriggeringActionBase t)
    {
        // The as cast hands Update a null when t is not a TriggeredAction.
        unitOfWork.TriggeredActionsRepository.Update(t as TriggeredAction);
    }
}

[ActionTypes(new[] { ActionType.HttpTrigger, ActionType.EmptyHttpTrigger, ActionType.HttpFileTrigger, ActionType.HttpFileTriggerMultipleSites, ActionType.HttpTriggerMultipleSites })]
internal sealed class TriggeredActionHandler : ConfigurationAccessorBase<IRetrievableConfiguration>
{
    public override IRetrievableConfiguration GetConfiguration(UnitOfWork unitOfWork, int sourceId)
    {
        return unitOfWork.TriggeredActionsRepository.GetById(sourceId);
    }

    // The direct cast throws InvalidCastException when t is not a TriggeredAction.
    public override ChangeLog GetChangeLog(IRetrievableConfiguration t)
    {
        return ((TriggeredAction)t).ChangeLog;
    }
}
