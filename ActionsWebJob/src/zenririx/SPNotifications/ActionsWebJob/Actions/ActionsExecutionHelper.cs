/*
 * Throws DisallowedActionRecalculationException when a calculation may not be recalculated, and
 * returns normally otherwise. The checks run in order: the Disabled flag, the NeedToDelete flag,
 * then the Disabling and Initializing flags parsed from the Info JSON. The first match sets the
 * error message. Info is parsed only when neither entity flag is set.
 */
using System;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.ActionsWebJob.Exceptions;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.ActionsWebJob.Actions
{
    public static class ActionsExecutionHelper
    {
        public static void ThrowErrorIfActionCannotBeRecalculated(IInitCalculationInfo calculation)
        {
            string error = String.Empty;
            if (calculation.Disabled)
            {
                error = "current calculation is currently disabling";
            }
            else if (calculation.NeedToDelete)
            {
                error = "cannot recalculate this calculation because it is in deleting state.";
            }
            else
            {
                var calcInfo = InfoModel.FromJson(calculation.Info);

                if (calcInfo.Disabling)
                {
                    error = "current calculation is currently disabling";
                }
                else if (calcInfo.Initializing)
                {
                    error = "calculation is currently disabling";
                }
            }

            // An empty message means no check matched, so recalculation is allowed.
            if (!string.IsNullOrEmpty(error))
            {
                throw new DisallowedActionRecalculationException(error);
            }
        }
    }
}
