/*
 * Maps an action type to a failure handler: ActionFailure gets a new tracker, and any other type
 * throws.
 */
using System;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed class ActionFactory2
{
    public ActionFailureHandler CreateHandler(ActionType actionType)
    {
        if (actionType == ActionType.ActionFailure)
        {
            return new ActionFailureTracker();
        }

        throw new Exception(StringLookupCache.lh(512883119));
    }
}
