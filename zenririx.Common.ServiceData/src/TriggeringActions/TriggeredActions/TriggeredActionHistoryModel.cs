/*
 * Adds a trigger type to the triggering-action history record; the empty constructor leaves
 * Trigger at its enum default.
 */
namespace zenririx.Common.ServiceData.TriggeringActions.TriggeredActions
{
    public class TriggeredActionHistoryModel: TriggeringActionHistoryModel
    {
        private TriggerType _trigger;
        public TriggeredActionHistoryModel() { }

        public TriggerType Trigger
        {
            get { return this._trigger; }
            set { this._trigger = value; }
        }
    }
}
