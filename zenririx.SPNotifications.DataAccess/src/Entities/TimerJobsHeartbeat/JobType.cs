namespace zenririx.SPNotifications.DataAccess.Entities.TimerJobsHeartbeat
{
    /// <summary>
    /// Stored numbers; keep existing values unchanged.
    /// </summary>
    public enum JobType
    {
        Actions = 0,
        SA = 1,
        HttpTrigger = 2,
        ActionsWebJob = Actions, // the name 004's Functions uses
        HttpTriggerTimerJob = HttpTrigger, // the name 010's HttpTriggerPostponeJob uses
        HTTPTriggerJob = HttpTrigger // the name 006's Functions uses
    }
}
