using System.Collections.Generic;
using zenririx.SPNotifications.DataAccess.Models;

namespace zenririx.SPNotifications.DataAccess
{
    /// <summary>
    /// What part 004's RunTriggeredAction asks of the unit of work while its triggered actions run.
    /// </summary>
    public partial class UnitOfWork
    {
        /// <summary>
        /// The run state of each triggered action of the ids, keyed by the triggered action's id, as
        /// ConfigurationsCancellationChecker reads it: the triggered actions repository's GetRunStates.
        /// </summary>
        public Dictionary<int, ConfigurationRunState> GetActiveConfigurationRunStates(IEnumerable<int> triggeredActionIds)
        {
            return TriggeredActionsRepository.GetRunStates(triggeredActionIds);
        }
    }
}
