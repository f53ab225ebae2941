using System;
using zenririx.Common.ServiceData.TriggeringActions.TriggeringHistoryActions;
using zenririx.Common.ServiceData.TriggeringActions.TriggeringSharedActions;

namespace zenririx.Common.ServiceData.TriggeringActions.ScheduledActions {
    /// <summary>
    /// Schedule fields are not checked or derived from one another here; both start time forms and
    /// all time zone values must be filled in by the caller.
    /// </summary>
    public class ScheduledActionDTO : TriggeringActionDTO {
        public ScheduledActionDTO() {
            // Fixes the type to Scheduled on every new instance, so callers never need to set it
            // to get a scheduled action.
            TriggeringActionType = TriggeringActionType.Scheduled;
        }

        /// <summary>
        ///     Id of the scheduled action
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        ///     cron expression written in Quartz Format
        /// </summary>
        public string CronExpression { get; set; }

        /// <summary>
        ///     Clear text Cron Expression e.g Every 5 Minutes
        /// </summary>
        public string CronHumanText { get; set; }

        /// <summary>
        ///     Intended start date time of the job (client local time)
        /// </summary>
        public DateTime StartDateTime { get; set; }

        /// <summary>
        ///     Unix Time Stamp in seconds
        /// </summary>
        public long StartDateTimeTicks { get; set; }

        /// <summary>
        ///     Id or Olson Time Zone. e.g 'Europe/Berlin'
        /// </summary>
        public string TimeZoneId { get; set; }

        /// <summary>
        ///     Full String of Time Zone with UTC e.g "(UTC+01:00) Amsterdam, Berlin, Rome, Stockholm, Vienna
        /// </summary>
        public string TimeZoneName { get; set; }

        /// <summary>
        ///     TimeZone offset in minutes
        /// </summary>
        public int TimeZoneOffset { get; set; }

        /// <summary>
        ///     Needed to filter only Features ScheduledJobs
        /// </summary>
        public string Filter { get; set; }
    }

    /// <summary>
    /// IsForced defaults to false, so a history entry counts as schedule-triggered unless a forced
    /// run sets it.
    /// </summary>
    public class ScheduledActionHistoryModel : TriggeringActionHistoryModel {
        public ScheduledActionHistoryModel() {
        }

        /// <summary>
        ///     Indicates that the action was not triggered by the schedule but forced by user
        /// </summary>
        public bool IsForced { get; set; }
    }
}
