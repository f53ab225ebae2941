/*
 * Turns stored execution-history entries into history view models for API responses. The
 * constructor asks the derived controller for the queue sender it will use. PopulateBaseHistoryLog
 * reads one entry and deserializes its JSON details. It then settles the overall log type from the
 * nested action statuses and builds the message, the local start time and the duration text.
 * Finally it adds one model per item, whose action trees BuildSingleActionsDTO maps recursively.
 * The time-zone conversion and duration helpers are shared by all these steps.
 */
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.Common.ServiceData.TriggeringActions;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess.Entities.History;
using System;
using System.Configuration;
using System.Linq;
using System.Collections.Generic;
using System.Web.Http;
using System.Globalization;

namespace zenririx.SPNotifications.API.Controllers
{
    /// <summary>
    /// Derived controllers only have to supply the queue sender; the history formatting lives here.
    /// </summary>
    public abstract class TriggeringActionController : ApiController
    {
        #region Constants

        /// <summary>
        /// Day.month.year with a 24-hour hour that has no leading zero; the ':' is the current
        /// culture's time separator because no format provider is passed.
        /// </summary>
        private const string FORMAT_Date = "dd.MM.yyyy H:mm:ss";

        /// <summary>
        /// Always used with the invariant culture, so 3.5 seconds renders as "3.50" with a '.'
        /// decimal point.
        /// </summary>
        private const string FORMAT_ExecTime = "0.00";

        #endregion Constants

        #region Constructors

        public TriggeringActionController()
        {
            // The abstract factory runs before the derived constructor body, so an override must
            // not depend on state set there.
            this.QueueManager = CreateQueueManager();
        }

        #endregion Constructors

        #region Abstract Methods

        protected abstract QueueMessageSender CreateQueueManager();

        #endregion Abstract Methods

        #region Properties

        //Protected

        protected QueueMessageSender QueueManager { get; }

        #endregion Properties

        #region Methods

        //Protected

        protected double? CalculateHistoryExecutionTime(DateTime? dtStart, DateTime? dtEnd)
        {
            // Stays null unless both times are present, so callers can leave the duration suffix
            // out.
            var result = new double?();

            if (dtStart != null && dtEnd != null)
            {
                // Rounded to two decimals, e.g. 1.234 s gives 1.23; the value is negative if the
                // end precedes the start.
                result = Math.Round(((DateTime)dtEnd - (DateTime)dtStart).TotalSeconds, 2);
            }

            return result;
        }

        protected DateTime ConvertDateFromUTCToLocal(DateTime dateTime, string timeZoneId)
        {
            // With no zone given the value is returned unchanged, which effectively shows UTC.
            if (string.IsNullOrEmpty(timeZoneId))
            {
                return dateTime;
            }

            // The input is treated as UTC; an ID unknown to the system throws
            // TimeZoneNotFoundException.
            return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(dateTime, "UTC", timeZoneId);
        }

        protected void PopulateBaseHistoryLog
            (
                TriggeringActionHistoryModel model,
                IHistoryLogDBEntry logDbEntry,
                string timeZoneId,
                bool isLastLog
            )
        {
            // The attempt number serves as the row identifier.
            model.Id = logDbEntry.AttemptNumber;
            model.Date = logDbEntry.StartTime;

            // Stays null when no JSON is stored, and every details-based step below is then
            // skipped.
            var details = (HistoryLogJsonDataModel)null;
            string details_json = logDbEntry.DataJSON;
            if (!string.IsNullOrEmpty(details_json))
            {
                details = HistoryLogJsonDataModel.Deserialize(details_json);
            }

            model.LogType = logDbEntry.LogType;

            // A Success entry becomes Error if any item has a directly failed action; only each
            // item's top-level actions are checked for Error.
            if (model.LogType == LogType.Success)
            {
                if
                    (
                        details is object &&
                        details.Items.Any
                        (
                            item => item.Actions.Any
                            (
                                action => HasFailedActionHistory(action)
                            )
                        )
                    )
                {
                    model.LogType = LogType.Error;
                }
            }

            // Reached only if still Success, so Error outranks Warning; warnings are searched at
            // any nesting depth.
            if (model.LogType == LogType.Success)
            {
                if
                    (
                        details is object &&
                        details.Items.Any
                        (
                            item => item.Actions.Any
                            (
                                action => HasWarningActionHistory(action)
                            )
                        )
                    )
                {
                    model.LogType = LogType.Warning;
                }
            }

            var logTypeAddInfo = "";
            switch (model.LogType)
            {
                case LogType.Success:
                    logTypeAddInfo = "successfully";
                    break;

                case LogType.Error:
                    logTypeAddInfo = "failed";
                    break;

                case LogType.Warning:
                    logTypeAddInfo = "warning";
                    break;

                // The newest Interrupted entry is still running and keeps its type; an older one
                // was resumed later, so it is shown as a Warning.
                case LogType.Interrupted:
                    if (isLastLog)
                    {
                        logTypeAddInfo = "in progress";
                    }
                    else
                    {
                        logTypeAddInfo = "interrupted, but continued in next execution";
                        model.LogType = LogType.Warning;
                    }
                    break;
            }

            // Gives e.g. "ActionName - failed"; types without a case above leave the suffix empty,
            // giving "ActionName - ".
            model.Message = $"{logDbEntry.ActionName} - {logTypeAddInfo}";

            model.AdditionalInfo = ConvertDateFromUTCToLocal(logDbEntry.StartTime, timeZoneId).ToString(FORMAT_Date);
            // Without a finish time no duration is appended; otherwise the text ends like " (12.40
            // s)".
            var totalExecutionTime = CalculateHistoryExecutionTime(logDbEntry.StartTime, logDbEntry.FinishTime);
            if (totalExecutionTime != null)
            {
                model.AdditionalInfo += $" ({((double)totalExecutionTime).ToString(FORMAT_ExecTime, CultureInfo.InvariantCulture)} s)";
            }

            if (details is object)
            {
                // Item models are appended, so model.ItemsHistory must already exist.
                model.DetailsInfo = details.ErrorMessage;

                foreach (var item in details.Items)
                {
                    // The precedence is Error, then Warning, then all Skipped, then all Success or
                    // Skipped; any other mix stays Nothing. An item with no actions counts as
                    // Skipped because All is true for an empty list.
                    var itemLogType = LogType.Nothing;
                    if (item.Actions.Any(v => HasFailedActionHistory(v)))
                    {
                        itemLogType = LogType.Error;
                    }
                    else if (item.Actions.Any(v => HasWarningActionHistory(v)))
                    {
                        itemLogType = LogType.Warning;
                    }
                    else if (item.Actions.All(v => v.Status == LogType.Skipped))
                    {
                        itemLogType = LogType.Skipped;
                    }
                    else if (item.Actions.All(v => v.Status == LogType.Success || v.Status == LogType.Skipped))
                    {
                        itemLogType = LogType.Success;
                    }

                    var itemHistoryModel = new TriggeringActionHistoryItemModel()
                    {
                        ItemId = item.ID.ToString(),
                        Message = item.Title,
                        LogType = itemLogType,
                        ActionsHistory = this.BuildSingleActionsDTO(item.Actions, timeZoneId)
                    };

                    // The item's date is the start of its first action; an item without actions
                    // gets no additional info.
                    var firstHistory = item.Actions.FirstOrDefault();
                    if (firstHistory is object)
                    {
                        var itemHistoryModel_Date = ConvertDateFromUTCToLocal(firstHistory.Start, timeZoneId);
                        itemHistoryModel.AdditionalInfo = itemHistoryModel_Date.ToString(FORMAT_Date);

                        // Sum over nullable values ignores nulls, so an unfinished action adds
                        // nothing; durations 1.20 and null give 1.20.
                        var totalExecutionTime2 = item.Actions.Sum(a => CalculateHistoryExecutionTime(a.Start, a.End));
                        if (totalExecutionTime2 != null)
                        {
                            itemHistoryModel.AdditionalInfo += $" ({((double)totalExecutionTime2).ToString(FORMAT_ExecTime, CultureInfo.InvariantCulture)} s)";
                        }
                    }

                    model.ItemsHistory.Add(itemHistoryModel);
                }
            }
        }

        protected int GetExportHistoryExecutions()
        {
            // TryParse sets the result to 0 on failure, so a missing or non-numeric setting falls
            // back to 1000 explicitly.
            if (!int.TryParse(ConfigurationManager.AppSettings["ExportHistoryExecutions"], out int result))
            {
                result = 1000;
            }

            return result;
        }

        //Private

        private bool HasFailedActionHistory(SingleActionExecutionLogModel actionHistory)
        {
            // Only this action's own status counts; failed sub-actions do not.
            return
                actionHistory.Status == LogType.Error;
        }

        private bool HasWarningActionHistory(SingleActionExecutionLogModel actionHistory)
        {
            // Recurses through sub-actions at every depth, so a warning deeply nested still marks
            // the whole chain.
            return
                actionHistory.Status == LogType.Warning ||
                actionHistory.Actions.Any(subAction => HasWarningActionHistory(subAction));
        }

        private List<TriggeringActionHistoryActionModel> BuildSingleActionsDTO(List<SingleActionExecutionLogModel> actionsDbLogs, string timeZoneId)
        {
            // Maps each log and its sub-actions recursively. An action shows Warning if any direct
            // sub-action has Warning status (one level only); otherwise it keeps its own status,
            // even if that is Error.
            return
                (from actionDbLog in actionsDbLogs
                 let log_type = actionDbLog.Actions.Any(v => v.Status == LogType.Warning) ? LogType.Warning : actionDbLog.Status
                 select new TriggeringActionHistoryActionModel()
                 {
                     LogType = log_type,
                     DetailsInfo = actionDbLog.Message,
                     Message = actionDbLog.Action,
                     AdditionalInfo = ConvertDateFromUTCToLocal(actionDbLog.Start, timeZoneId).ToString(FORMAT_Date) +
                         ((CalculateHistoryExecutionTime(actionDbLog.Start, actionDbLog.End) is double totalExecutionTime) ? $" ({totalExecutionTime.ToString(FORMAT_ExecTime, CultureInfo.InvariantCulture)} s)" : ""),
                     ExecutionTime = CalculateHistoryExecutionTime(actionDbLog.Start, actionDbLog.End),
                     Actions = this.BuildSingleActionsDTO(actionDbLog.Actions, timeZoneId)
                 }
                 ).ToList();
        }

        #endregion Methods
    }
}
