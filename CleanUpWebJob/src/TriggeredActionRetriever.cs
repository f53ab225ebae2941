/*
 * Loads and updates triggered actions by numeric id for the NotificationHandler flow.
 */
using System;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

internal sealed class TriggeredActionRetriever : NotificationHandler<TriggeredAction>
{
    public override TriggeredAction Retrieve(UnitOfWork unitOfWork, string id)
    {
        // Convert.ToInt32 maps null to 0 and throws FormatException on non-numeric text; "42"
        // loads id 42.
        return unitOfWork.TriggeredActionsRepository.GetById(Convert.ToInt32(id));
    }

    protected override void Save(UnitOfWork unitOfWork, TriggeredAction item)
    {
        unitOfWork.TriggeredActionsRepository.Update(item);
    }
}
