/*
 * Builds telemetry records for a triggered action: the shared triggering-action properties, its
 * ids, its trigger and the calculation type. When it is given a specific action and name, it also
 * merges in that action's own properties.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.Common.Actions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using System.Collections.Generic;

namespace zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions
{
	public class TriggeredActionsLogger : GenericTriggerringActionsLogger<TriggeredAction>
	{
		private readonly string _actionName;
		private readonly DataAccess.Entities.Action _action;

		public TriggeredActionsLogger(TriggeredAction model) : base(model)
		{

		}

		/// <summary>
		/// The extra action data is used only when both the name and the action are set; the
		/// one-argument constructor leaves them empty.
		/// </summary>
		public TriggeredActionsLogger(TriggeredAction model, DataAccess.Entities.Action action, string actionName) : base(model)
		{
			_actionName = actionName;
			_action = action;
		}

		public override TelemetryInfo GetLogInfo()
		{
			TelemetryInfo result = base.GetLogInfo();

			if (base.Entity != null)
			{
				result.Properties["TriggeredActionId"] = Entity.Id.ToString();
				result.Properties["Event"] = Entity.Trigger.ToString();
				result.Properties["TargetListId"] = Entity.TargetListId.ToString();
				// Both the TriggeredActionId and TriggeringActionId keys hold the entity's Id.
				result.Properties["TriggeringActionId"] = Entity.Id.ToString();
				result.Properties["Calculation"] = CalculationType.RUN_TRIGGERED_ACTION.ToString();

				// Properties from ActionLogger are written last, so they replace any key of the
				// same name set above.
				if (!string.IsNullOrEmpty(_actionName) && _action != null)
				{
					var addProperties = ActionLogger.GetLogInfo(_action, _actionName).Properties;

					foreach (KeyValuePair<string, string> prop in addProperties)
					{
						result.Properties[prop.Key] = prop.Value;
					}
				}
			}

			return result;
		}
	}
}
