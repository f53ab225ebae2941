/*
 * Holds the data for one triggered-action run: its id, its trigger type, the tree of actions to
 * run and the stored entity.
 */
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using System.Collections.Generic;

namespace zenririx.SPNotifications.Common.TriggeringActions
{
	public partial class TriggeredActionRunInfo
	{
		public int TriggeredActionId { set; get; }
		public TriggerType Trigger { get; set; }
		public List<BaseActionData> ActionsTree { get; set; }
		public TriggeredAction TriggeredActionEntity { get; set; }
	}
}
