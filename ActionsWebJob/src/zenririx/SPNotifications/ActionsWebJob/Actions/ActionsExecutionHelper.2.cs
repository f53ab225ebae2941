/*
 * Blocks recalculation of a calculation by throwing DisallowedActionRecalculationException with a
 * looked-up message. This happens when the calculation is disabled, marked for deletion, or its
 * Info JSON shows it disabling or initializing. The checks run in that order and the first match
 * decides the message. The Info JSON is parsed only when neither flag is set.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    using zenririx.Common.ServiceData.Calculations;
    using zenririx.SPNotifications.ActionsWebJob.Exceptions;
    using zenririx.SPNotifications.DataAccess.Entities;

    public static class ActionsExecutionHelper
    {
        public static void ThrowErrorIfActionCannotBeRecalculated(IInitCalculationInfo calculation)
        {
            string message = string.Empty;
            if (calculation.Disabled)
            {
                message = StringLookupCache.Get(512883034);
            }
            else if (calculation.NeedToDelete)
            {
                message = StringLookupCache.Get(512883040);
            }
            else
            {
                InfoModel info = InfoModel.FromJson(calculation.Info);
                if (info.Disabling)
                {
                    message = StringLookupCache.Get(512883164);
                }
                else if (info.Initializing)
                {
                    message = StringLookupCache.Get(512883097);
                }
            }

            if (!string.IsNullOrEmpty(message))
            {
                throw new DisallowedActionRecalculationException(message);
            }
        }
    }
}
