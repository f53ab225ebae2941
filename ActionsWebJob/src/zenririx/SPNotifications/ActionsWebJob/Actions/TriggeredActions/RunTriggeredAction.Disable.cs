using zenririx.SPNotifications.ActionsWebJob.DisableConfiguration;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions
{
    /// <summary>
    /// What RunTriggeredAction calls when a triggered action may no longer run during the run.
    /// </summary>
    public partial class RunTriggeredAction
    {
        /// <summary>
        /// Queues the disabling of the triggered action, as a failed init queues it
        /// (DisableConfigurationActionRegistrator).
        /// </summary>
        private void DisableTriggeredAction(TriggeredAction triggeredAction)
        {
            DisableConfigurationActionRegistrator<TriggeredAction>.RegisterDisableConfigurationAction(triggeredAction);
        }
    }
}
