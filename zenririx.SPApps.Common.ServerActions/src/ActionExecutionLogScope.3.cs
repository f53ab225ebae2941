using zenririx.Common.ServiceData.Diagnostics;
using zenririx.SPApps.Common.ServerUtilities.Monitor;

using System;
using System.Collections.Generic;
using System.Linq;
using ActionExecutionLogModel = zenririx.SPNotifications.DataAccess.Entities.History.SingleActionExecutionLogModel;

namespace zenririx.SPApps.Common.ServerActions
{
	/// <summary>
	/// Logs one action's run from construction to Close: the log entry starts in the constructor,
	/// and the status, message and timings are written when the scope is disposed.
	/// </summary>
	public partial class ActionExecutionLogScope : ExecutionLogScopeBase
	{
		private LogType _currentStatus = LogType.UNDEFINED;
		private string _message = string.Empty;
		private string _customLogMessage = string.Empty;
		private readonly TimeMonitor _timeMonitor;
		private readonly string _actionTitle;

		private ISingleActionExecutionLog _actionManager;

		protected ISingleActionExecutionLog CurrentActionExecutionLogModel
		{
			get { return _actionManager; }
			private set { _actionManager = value; }
		}

		private TimeMonitor TimeMonitor { get { return _timeMonitor; } }
		private string ActionTitle { get { return _actionTitle; } }

		public ActionExecutionLogScope(string actionTitle, IActionHistoryLogger logger)
				: base(logger)
		{
			_timeMonitor = new TimeMonitor();
			_actionTitle = actionTitle;
			// Starting here means the timer and the log entry exist before any Mark call can
			// happen.
			Start();
		}

		public void Start()
		{
			TimeMonitor.Start();
			CurrentActionExecutionLogModel = Logger.StartExecution(ActionTitle);
		}

		/// <summary>
		/// Must be called to mark the logging step as failed
		/// </summary>
		/// <param name="ex"></param>
		public void MarkFailed(Exception ex)
		{
			MarkFailed(ex.Message);
		}

		/// <summary>
		/// Must be called to mark the logging step as failed
		/// </summary>
		/// <param name="errorMessage"></param>
		public void MarkFailed(string errorMessage)
		{
			_currentStatus = LogType.EXECUTION_ERROR;
			_message = errorMessage;
		}

		public void MarkWarning(string warningMessage)
		{
			_currentStatus = LogType.EXECUTION_WARNING;
			_message = warningMessage;
		}

		/// <summary>
		/// Must be called to mark the logging step as failed
		/// </summary>
		public void MarkFailed()
		{
			_currentStatus = LogType.EXECUTION_ERROR;
		}

		/// <summary>
		/// MUst be called to mark the logging step as skipped
		/// </summary>
		public void MarkSkipped()
		{
			SetCustomMessage("Skipped");
			_currentStatus = LogType.EXECUTION_SKIPPED;
		}

		public void SetCustomMessage(string msg)
		{
			_customLogMessage = msg;
		}


		/// <summary>
		/// Runs once from Dispose. Calling it again would finish the timer and send EndExecution a
		/// second time.
		/// </summary>
		public void Close()// in the dispose)
		{
			TimeMonitor.Finish();
			if (CurrentActionExecutionLogModel != null)
			{
				// An empty message leaves any message already on the log model in place.
				if (!string.IsNullOrEmpty(_message))
				{
					CurrentActionExecutionLogModel.Message = _message;
				}

				// If this action execution, did not failed or ended with a warning sign, check if there is  any operation of the action that throw an exception

				if (_currentStatus == LogType.UNDEFINED)
				{
					LogType calculatedStatus = LogType.EXECUTION_OK;

					List<ISingleActionExecutionLog> childActions = CurrentActionExecutionLogModel.Actions.OfType<ISingleActionExecutionLog>().ToList();
					foreach (ISingleActionExecutionLog action in childActions)
					{
						if (action.Status == LogType.EXECUTION_ERROR)
						{
							calculatedStatus = LogType.EXECUTION_ERROR;
							break;
						}
						else if (action.Status == LogType.EXECUTION_WARNING)
						{
							calculatedStatus = LogType.EXECUTION_WARNING;
						}
					}
					_currentStatus = calculatedStatus;
				}

				// Appended to the action title, so a skipped step is logged as "<title> -
				// Skipped".
				if(!string.IsNullOrEmpty(_customLogMessage))
				{
					CurrentActionExecutionLogModel.Action += " - " + _customLogMessage;
				}

				CurrentActionExecutionLogModel.Status = _currentStatus;
				CurrentActionExecutionLogModel.Start = TimeMonitor.GetStartTime();
				CurrentActionExecutionLogModel.End = TimeMonitor.GetFinishTime();
				Logger.EndExecution(CurrentActionExecutionLogModel);
			}
		}

		/// <summary>
		/// Depth-first: children's warnings come before this entry's own warning.
		/// </summary>
		public string[] GetWarningMessages()
		{
			return ParseExecutionWarningMessages(CurrentActionExecutionLogModel).ToArray();
		}

		protected override void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Only children of type ActionExecutionLogModel are searched, so other child log types add
		/// no warnings.
		/// </summary>
		private static IEnumerable<string> ParseExecutionWarningMessages(ISingleActionExecutionLog actionExecutionLogModel)
		{
			foreach (ActionExecutionLogModel childAction in actionExecutionLogModel.Actions.OfType<ActionExecutionLogModel>())
			{
				foreach (string msg in ParseExecutionWarningMessages(childAction))
				{
					yield return msg;
				}
			}

			if (actionExecutionLogModel.Status == LogType.EXECUTION_WARNING)
			{
				yield return actionExecutionLogModel.Message;
			}
		}
	}
}
