/*
 * Shared flow for configuration-driven handlers. ExecuteAsync opens one UnitOfWork, has the
 * subclass load its configuration and queue an action, updates a per-configuration message
 * counter, and saves everything with a single Save. ActionsToExecute counts messages since the
 * window start, which is stored in ActionsToExecuteTime as UTC ticks. Once that start is more than
 * 30 minutes old, an event is logged if the count is above 300, and both fields are reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using zenririx.Common.Queue.Exceptions;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
// ReSharper disable CheckNamespace

namespace zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations
{
    public abstract class GenericMessageHandler<T> : NotificationMessageHandler where T : IActionsToExecute
    {
        /// <summary>
        /// A count of exactly 300 is not reported; the event needs 301 or more.
        /// </summary>
        private const int ActionsLimitPerConfiguration = 300;
        private const int ActionsLimitPerConfigurationInterval = 30;  //Minutes

        public abstract T GetCalculation(Dictionary<string, object> data, UnitOfWork unitOfWork);
        public abstract void DoInternalWork(T calculation, UnitOfWork unitOfWork);

        public override async Task ExecuteAsync(Dictionary<string, object> data)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var calculation = GetCalculation(data, unitOfWork);
                // The first data entry names the id that failed. The callers shown pass a single
                // entry, so this is the id key and its value.
                if (calculation == null)
                {
                    var idVal = data.First();
                    throw new WrongWebHookDataException($"Cannot get calculation for {idVal.Key}: {idVal.Value}");
                }

                DoInternalWork(calculation, unitOfWork);

                // The counter is incremented before the window check, so this message counts
                // toward the limit being tested.
                calculation.ActionsToExecute++;

                // Example: the window started at 10:00 and a message arrives at 10:31. Since 10:00
                // is before 10:01, the window closes, a count of 301 logs the event, and then the
                // count becomes 0 and the start becomes 10:31. A start of 0 ticks always triggers
                // a reset on the first message.
                if(calculation.ActionsToExecuteTime < DateTime.UtcNow.AddMinutes(-ActionsLimitPerConfigurationInterval).Ticks)
                {
                    var actionsLogTime = DateTime.UtcNow;
                    if (calculation.ActionsToExecute > ActionsLimitPerConfiguration)
                    {
                        //Log to AppInsights about exceeded actions limit
                        var telemetryInfo = GetTelemetryInfo(calculation, actionsLogTime);

                        TelemetryLogger.TrackEvent(
                            "ActionsLimitPerConfigurationExceeded",
                            telemetryInfo);
                    }

                    calculation.ActionsToExecute = 0;
                    calculation.ActionsToExecuteTime = actionsLogTime.Ticks;

                }

                // A single Save persists the subclass's action and link rows together with the
                // counter changes.
                unitOfWork.Save();
            }
        }

        public virtual TelemetryInfo GetTelemetryInfo(T calculation, DateTime universalTime)
        {
            // ActionsCount is recorded both as a string property and as a metric.
            TelemetryInfo telemetryInfo = new TelemetryInfo()
            {
                Properties =
                {
                    {"TimePeriodInMinutes", ActionsLimitPerConfigurationInterval.ToString()},
                    {"CurrentLogTime", universalTime.ToString(CultureInfo.InvariantCulture) },
                    {"ActionsCount", calculation.ActionsToExecute.ToString() }
                },
                Metrics =
                {
                    { "ActionsLimitPerConfigurationExceeded", calculation.ActionsToExecute }
                }

            };
            return telemetryInfo;
        }
    }
}
