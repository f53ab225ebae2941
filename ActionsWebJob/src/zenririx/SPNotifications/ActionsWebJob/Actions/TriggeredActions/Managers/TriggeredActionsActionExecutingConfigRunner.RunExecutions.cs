using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.Common.TriggeringActions.Cancellation;
using zenririx.SPNotifications.DataAccess;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Managers
{
    /// <summary>
    /// The form RunTriggeredAction builds the runner in: with the checker that watches whether each triggered
    /// action may still run.
    /// </summary>
    public partial class TriggeredActionsActionExecutingConfigRunner
    {
        private readonly ConfigurationsCancellationChecker<int> _cancellationChecker;

        public TriggeredActionsActionExecutingConfigRunner(List<TriggeredActionRunInfo> triggeredActionsRunInfo, VersionChangesMap versionsMap,
                        ActionExecutingConfigRunnerConfiguration actionExecutionConfigRunnerConfiguration, Guid targetListId, UnitOfWork unitOfwork,
                        ConfigurationsCancellationChecker<int> cancellationChecker)
            : this(triggeredActionsRunInfo, versionsMap, actionExecutionConfigRunnerConfiguration, targetListId, unitOfwork)
        {
            _cancellationChecker = cancellationChecker;
        }

        /// <summary>
        /// Triggered actions the checker has cancelled (disabled, deleted) by now do not run; with none left
        /// nothing runs.
        /// </summary>
        public override Task<bool> RunExecutionsAsync()
        {
            if (_cancellationChecker != null)
            {
                _triggeredActionsRunInfo.RemoveAll(runInfo => _cancellationChecker.IsCancelled(runInfo.TriggeredActionId));
                if (_triggeredActionsRunInfo.Count == 0)
                {
                    return Task.FromResult(true);
                }
            }

            return base.RunExecutionsAsync();
        }
    }
}
