/*
 * Scheduled triggering action. Its constructor sets the action type to Scheduled. It holds a cron
 * expression with readable text, a start time as a DateTime and as ticks, time zone details and a
 * filter.
 */
using System;

namespace zenririx.Common.ServiceData.TriggeringActions.ScheduledActions;

public class ScheduledActionDTO : TriggeringActionDTO
{
    public ScheduledActionDTO()
    {
        this.TriggeringActionType = TriggeringActionType.Scheduled;
    }
    
    public Guid Id { get; set; }

    public string CronExpression { get; set; }
    public string CronHumanText { get; set; }
    
    public DateTime StartDateTime { get; set; }
    public long StartDateTimeTicks { get; set; }

    public string TimeZoneId { get; set; }
    public string TimeZoneName { get; set; }
    public int TimeZoneOffset { get; set; }

    public string Filter { get; set; }
}
