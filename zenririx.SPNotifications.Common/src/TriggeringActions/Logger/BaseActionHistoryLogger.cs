/*
 * Records one run of a triggering action as a database history entry, with a tree of the action
 * executions done for each list item, and reports the start and finish to telemetry. LogStarted
 * creates the entry through the subclass hooks and stores it with AddLog. SetCurrentItem opens an
 * item node, and StartExecution/EndExecution push and pop nested action nodes beneath it.
 * LogCompleted or LogFailed then turns the item models into DataJSON and writes it back through
 * UpdateLog. The current-node pointers, the Executions list, the TimeMonitor and the owned
 * UnitOfWork are the state these calls share.
 */
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPApps.Common.ServerUtilities.Monitor;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.History;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace zenririx.SPNotifications.Common.TriggeringActions.Logger
{
	public abstract class BaseActionHistoryLogger : IDisposable, IActionHistoryLogger
	{
		/// <summary>
		/// Makes Dispose idempotent, so the UnitOfWork is disposed at most once.
		/// </summary>
		private bool isDisposed;

		private List<ItemExecutionsLogNode> executionNodes;
		/// <summary>
		/// Item node that new executions attach to when no action is open; null until
		/// SetCurrentItem or a subclass constructor sets it.
		/// </summary>
		protected ItemExecutionsLogNode _currentItemNode = null;
		/// <summary>
		/// Innermost open action node, used as the top of a stack whose lower entries are reached
		/// through each node's Parent.
		/// </summary>
		protected ItemActionExecutionLogNode _currentItemActionNode = null;

		private readonly ILogger telemetry;
		/// <summary>
		/// Created in the constructor and disposed by Dispose(true); subclasses use it for all
		/// repository work.
		/// </summary>
		private readonly UnitOfWork unitOfWorkInstance;
		private readonly TriggeringActionBase triggeringAction;
		private IHistoryLogDBEntry historyLogEntry;
		private readonly TimeMonitor monitor;

		protected List<ItemExecutionsLogNode> Executions { get => executionNodes; set => executionNodes = value; }
		protected ILogger TelemetryLogger => telemetry;
		protected UnitOfWork UnitOfWork => unitOfWorkInstance;

		protected virtual TriggeringActionBase Action => triggeringAction;
		protected virtual IHistoryLogDBEntry HistoryLog => historyLogEntry;

		public TimeMonitor TimeMonitor => monitor;

		public BaseActionHistoryLogger(TriggeringActionBase action, ILogger telemetryLogger)
		{
			triggeringAction = action;
			historyLogEntry = null;

			telemetry = telemetryLogger;
			unitOfWorkInstance = new UnitOfWork();
			monitor = new TimeMonitor();
			Executions = new List<ItemExecutionsLogNode>();
		}

		private void SetHistoryLog(IHistoryLogDBEntry logEntry)
		{
			historyLogEntry = logEntry;
		}

		/// <summary>
		/// A non-null item appends a fresh item node but keeps _currentItemActionNode, so every
		/// StartExecution should be matched by an EndExecution before the item is switched, or new
		/// executions nest under the old action.
		/// </summary>
		void IActionHistoryLogger.SetCurrentItem(ListItem item)
		{
			if (item == null)
			{
				this._currentItemNode = null;
				this._currentItemActionNode = null;
			}
			else
			{
				this._currentItemNode = new ItemExecutionsLogNode()
				{
					Model = new ExecutionPerItemLogModel() { ID = item.Id, Title = this.GetListItemDisplayName(item) }
				};
				this.Executions.Add(this._currentItemNode);
			}
		}

		/// <summary>
		/// Requires a current item node. The new node goes into both the node tree and the parent
		/// model's Actions list, so the serialized JSON keeps the same nesting. For example, Start
		/// A, Start B, End B, Start C gives item.Actions = [A] and A.Actions = [B, C].
		/// </summary>
		public ISingleActionExecutionLog StartExecution(string actionName)
		{
			var node = new ItemActionExecutionLogNode()
			{
				Parent = this._currentItemActionNode,
				Model = new SingleActionExecutionLogModel() { Action = actionName, Status = LogType.TASK_STARTED }
			};

			if (this._currentItemActionNode != null)
			{
				this._currentItemActionNode.Children.Add(node);
				this._currentItemActionNode.Model.Actions.Add(node.Model);
			}
			else
			{
				this._currentItemNode.Children.Add(node);
				this._currentItemNode.Model.Actions.Add(node.Model);
			}

			this._currentItemActionNode = node;

			return node.Model;
		}

		/// <summary>
		/// Pops only when the model is the innermost open one; any other model leaves the stack
		/// unchanged. The status set at start is not changed here.
		/// </summary>
		public void EndExecution(ISingleActionExecutionLog model)
		{
			if (this._currentItemActionNode.Model == model)
			{
				this._currentItemActionNode = this._currentItemActionNode.Parent;
			}
		}

		/// <summary>
		/// A timer already running keeps its earlier start time. Each call creates and stores a new
		/// entry, and the attempt number is computed before AddLog runs. Any failure is only
		/// reported to telemetry, so the caller's action goes on.
		/// </summary>
		void IActionHistoryLogger.LogStarted()
		{
			try
			{
				if (!TimeMonitor.IsRunning)
				{
					TimeMonitor.Start();
				}
				SetHistoryLog(CreateLogEntry());
				HistoryLog.AttemptNumber = GenerateNextAttemptNumber();
				HistoryLog.StartTime = TimeMonitor.GetStartTime();
				HistoryLog.ActionName = Action.Title;
				HistoryLog.LogType = LogType.TASK_STARTED;

				AddLog(HistoryLog);

				var telemetry = TelemetryLogger.GetLogInfo();
				telemetry.Properties["HistoryLogId"] = string.Format("{0}", HistoryLog.ConfigurationId);
				telemetry.Properties["ActionName"] = HistoryLog.ActionName ?? string.Empty;
				telemetry.Properties["AttemptNumber"] = string.Format("{0}", HistoryLog.AttemptNumber);
				telemetry.Properties["StartTime"] = string.Format("{0}", HistoryLog.StartTime);
				TelemetryLogger.LogEvent("HistoryLoggerSaveStart", telemetry);
			}
			catch (Exception ex)
			{
				TelemetryLogger.LogExeption(new Exception("UnexpectedHistoryLoggerSaveStartException, see inner exception for the details", ex));
			}
		}

		void IActionHistoryLogger.LogCompleted()
		{
			try
			{
				// With no entry, because LogStarted never ran or failed before SetHistoryLog,
				// completion writes nothing.
				if (HistoryLog != null)
				{
					TimeMonitor.Finish();

					HistoryLog.LogType = LogType.COMPLETED;
					HistoryLog.FinishTime = TimeMonitor.GetFinishTime();
					HistoryLog.ExecutionTime = TimeMonitor.GetTotalInSeconds();
					var jsonData = new HistoryLogJsonDataModel() { Items = Executions.Select(i => i.Model).ToList() };
					HistoryLog.DataJSON = jsonData.Serialize();

					UpdateLog(HistoryLog);

					var telemetry = TelemetryLogger.GetLogInfo();
					telemetry.Properties["HistoryLogId"] = string.Format("{0}", HistoryLog.ConfigurationId);
					telemetry.Properties["ActionName"] = HistoryLog.ActionName ?? string.Empty;
					telemetry.Properties["AttemptNumber"] = string.Format("{0}", HistoryLog.AttemptNumber);
					telemetry.Properties["StartTime"] = string.Format("{0}", HistoryLog.StartTime);
					telemetry.Properties["FinishTime"] = string.Format("{0}", HistoryLog.FinishTime);
					TelemetryLogger.LogEvent("HistoryLoggerSaveFinish", telemetry);
				}
			}
			catch (Exception ex)
			{
				TelemetryLogger.LogExeption(new Exception("UnexpectedHistoryLoggerSaveFinishException, see inner exception for the details", ex));
			}
		}

		/// <summary>
		/// Joins the caller's message with the exception's own message into the text stored as
		/// ErrorMessage.
		/// </summary>
		void IActionHistoryLogger.LogFailed(string exceptionMessage, Exception exception)
		{
			this.RecordFailure(exception, exceptionMessage + " Exception Message : " + exception.Message);
		}

		void IActionHistoryLogger.LogFailed(Exception exception)
		{
			this.RecordFailure(exception, exception.Message);
		}

		/// <summary>
		/// The exception goes to telemetry before the try block, so it is reported even when the
		/// history update below fails.
		/// </summary>
		private void RecordFailure(Exception exception, string failureInfo)
		{
			TelemetryInfo info = new TelemetryInfo();
			info.Properties["ErrorMessage"] = failureInfo;
			TelemetryLogger.LogExeption(exception, info);

			try
			{
				using (var _safeManager = new UnitOfWork())
				{
					// When no entry exists yet, LogStarted creates and stores one first, so the
					// update below has a row to change.
					if (HistoryLog == null) //HistoryLogger was not initialized by error so this fix helps to take a time in a correct way
						(this as IActionHistoryLogger).LogStarted();

					TimeMonitor.Finish(); //as most probably LogCompleted has not been called yet

					HistoryLog.FinishTime = TimeMonitor.GetFinishTime();
					HistoryLog.ExecutionTime = TimeMonitor.GetTotalInSeconds();
					HistoryLog.LogType = LogType.ERROR;

					// The error text is stored next to the item trees gathered so far, so partial
					// progress is kept.
					var jsonData = new HistoryLogJsonDataModel() { ErrorMessage = failureInfo, Items = Executions.Select(i => i.Model).ToList() };
					HistoryLog.DataJSON = jsonData.Serialize();

					UpdateLog(HistoryLog);
				}
			}
			catch (Exception ex)
			{
				this.TelemetryLogger.LogExeption(new Exception("UnexpectedHistoryLoggerSaveFinishException, see inner exception for the details", ex));
			}
		}

		/// <summary>
		/// Prefers the file name unless the first ".aspx" is at its end: for "Home.aspx" (length 9,
		/// index 4 = 9 - 5) it falls back to a non-empty string Title. With neither, it returns an
		/// empty string.
		/// </summary>
		protected string GetListItemDisplayName(ListItem item)
		{
			var allFields = item.FieldValues;

			if (allFields.TryGetValue("FileLeafRef", out object fileNameObj))
			{
				var filename = fileNameObj as string;
				if (!string.IsNullOrEmpty(filename))
				{
					if (-1 == filename.IndexOf(".aspx") || filename.IndexOf(".aspx") != filename.Length - 5)
					{
						return fileNameObj.ToString();
					}
				}
			}
			if (allFields.TryGetValue("Title", out object titleObj))
			{
				if (titleObj is string && !string.IsNullOrEmpty((string)titleObj))
				{
					return titleObj.ToString();
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Called by LogStarted before the entry is stored, and the result becomes AttemptNumber.
		/// </summary>
		protected abstract int GenerateNextAttemptNumber();

		protected abstract IHistoryLogDBEntry CreateLogEntry();

		/// <summary>
		/// Stores a newly created entry; LogStarted calls it once per start.
		/// </summary>
		protected abstract void AddLog(IHistoryLogDBEntry logEntry);

		/// <summary>
		/// Writes back the status, times and DataJSON set by LogCompleted or RecordFailure.
		/// </summary>
		protected abstract void UpdateLog(IHistoryLogDBEntry logEntry);

		#region IDispose

		/// <summary>
		/// Managed resources are released only when called from Dispose(); the flag is set either
		/// way.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
			if (!this.isDisposed)
			{
				if (disposing)
				{
					this.UnitOfWork.Dispose();
				}
				this.isDisposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}
		#endregion
	}

	/// <summary>
	/// Ties the logger to one action type T and one entry type L; L's parameterless constructor
	/// lets CreateLogEntry build entries without subclass code.
	/// </summary>
	public abstract class BaseActionHistoryLogger<T, L> : BaseActionHistoryLogger where T : TriggeringActionBase where L : class, IHistoryLogDBEntry, new()
	{
		public BaseActionHistoryLogger(T action, ILogger telemetryLogger) : base(action, telemetryLogger)
		{

		}

		/// <summary>
		/// Hides the base property with a cast to T, which matches the action passed to the
		/// constructor.
		/// </summary>
		protected new T Action => (T)base.Action;

		protected override IHistoryLogDBEntry CreateLogEntry()
		{
			return Activator.CreateInstance<L>();
		}
	}
}
