/*
 * Wraps a triggered action so an action run can pass it on as its retrievable configuration;
 * GetConfiguration returns the wrapped entity as it is.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.TriggeredActions.Configuration
{
    using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;

    public class RunTriggeredActionActionConfiguration : BaseActionConfiguration
    {
        private TriggeredAction triggeredAction;

        public RunTriggeredActionActionConfiguration(TriggeredAction triggeredAction)
        {
            TriggeredAction = triggeredAction;
        }

        public TriggeredAction TriggeredAction
        {
            get
            {
                return this.triggeredAction;
            }

            // Set only by the constructor, so the wrapped action never changes after creation.
            private set
            {
                this.triggeredAction = value;
            }
        }

        public override DataAccess.Entities.IRetrievableConfiguration GetConfiguration()
        {
            return TriggeredAction;
        }
    }
}
