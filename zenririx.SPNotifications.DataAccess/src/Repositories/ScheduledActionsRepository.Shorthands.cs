using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using System;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    /// <summary>
    /// Members part 003 (SAWebJob) calls in other forms than the ones written.
    /// </summary>
    public partial class ScheduledActionsRepository
    {
        /// <summary>
        /// QuartzJob's name for GetById: the action with its executing configurations, or null.
        /// </summary>
        public ScheduledAction GetAction(Guid id) => GetById(id);

        /// <summary>
        /// Clears the stored processed item position (ScheduledActionRunner2 after a run; the other
        /// runner copy passes default).
        /// </summary>
        public void SetProcessedItemPosition(Guid id) => SetProcessedItemPosition(id, null);
    }
}
