/*
 * Loads and updates scheduled actions for NotificationHandler; TriggeringActionFactory selects it
 * for the Scheduled trigger type through its attribute.
 */
using System;
using zenririx.Common.ServiceData.TriggeringActions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;

[TriggeringActionTypeAttribute(new TriggeringActionType[] { TriggeringActionType.Scheduled })]
internal sealed class ScheduledActionHandler : NotificationHandler<TriggeringActionBase>
{
    public override TriggeringActionBase Retrieve(UnitOfWork unitOfWork, string id)
    {
        // The id must be a GUID string; new Guid throws FormatException on other text and
        // ArgumentNullException on null.
        return unitOfWork.ScheduledActionsRepository.GetById(new Guid(id));
    }

    protected override void Save(UnitOfWork unitOfWork, TriggeringActionBase item)
    {
        unitOfWork.ScheduledActionsRepository.Update(item as ScheduledAction);
    }
}
