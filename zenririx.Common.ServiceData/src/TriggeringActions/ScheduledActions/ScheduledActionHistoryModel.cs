/*
 * History entry for a scheduled action that adds an IsForced flag to the base fields.
 */
namespace zenririx.Common.ServiceData.TriggeringActions.ScheduledActions;

public class ScheduledActionHistoryModel : TriggeringActionHistoryModel
{
    public bool IsForced { get; set; }
}
