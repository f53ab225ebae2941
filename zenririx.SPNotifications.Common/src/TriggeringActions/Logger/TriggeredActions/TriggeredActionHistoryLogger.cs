/*
 * Stores triggered-action history entries through the TAHistoryLogs repository and saves after
 * each add or update. It numbers each attempt from the last one stored for the same action, and an
 * HTTP-triggered variant starts with an item node already in place.
 */
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPNotifications.DataAccess.Entities.History;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions;
using zenririx.SPNotifications.DataAccess.Repositories;

namespace zenririx.SPNotifications.Common.TriggeringActions.Logger.TriggeredActions
{
	public partial class TriggeredActionHistoryLogger : BaseActionHistoryLogger<TriggeredAction, TAHistoryLog>
	{
		public TriggeredActionHistoryLogger(TriggeredAction action) : base(action, new TriggeredActionsLogger(action))
		{

		}

		/// <summary>
		/// Stamps the action id and trigger on the entry before the first save, so later lookups of
		/// the last attempt find this row.
		/// </summary>
		protected override void AddLog(IHistoryLogDBEntry dbEntry)
		{
			var log = (TAHistoryLog)dbEntry;
			log.TriggeredActionId = this.Action.Id;
			log.Trigger = Action.Trigger;

			base.UnitOfWork.TAHistoryLogsRepository.Add(log);
			base.UnitOfWork.Save();
		}

		protected override void UpdateLog(IHistoryLogDBEntry dbEntry)
		{
			var log = (TAHistoryLog)dbEntry;

			((GenericRepository<TAHistoryLog>)base.UnitOfWork.TAHistoryLogsRepository).Update(log);
			base.UnitOfWork.Save();
		}
		
		/// <summary>
		/// For example, if the last stored attempt for this action is 3, the new run is numbered 4.
		/// </summary>
		protected override int GenerateNextAttemptNumber()
		{
			return base.UnitOfWork.TAHistoryLogsRepository.GetLastAttemptNumber(this.Action.Id) + 1;
		}
	}

	public class TriggeredActionHttpTriggerHistoryLogger : TriggeredActionHistoryLogger
	{
		public TriggeredActionHttpTriggerHistoryLogger(TriggeredAction action) : base(action)
		{
			// HTTP runs have no list item, so a placeholder item node with ID 0 and an empty title
			// is set up at once and StartExecution can run without calling SetCurrentItem.
			base._currentItemActionNode = null;

			base._currentItemNode = new ItemExecutionsLogNode()
				{
					Model = new ExecutionPerItemLogModel() { ID = 0, Title = System.String.Empty }
				};

			base.Executions.Add(_currentItemNode);
		}
	}
}
