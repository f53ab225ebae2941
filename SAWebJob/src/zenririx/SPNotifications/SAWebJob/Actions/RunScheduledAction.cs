/*
 * Runs a scheduled action at once by handing it to a new ScheduledActionRunner2; the Quartz
 * scheduler is only passed on to the base class.
 */
using Newtonsoft.Json;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions;
using System;
using System.Threading.Tasks;

namespace zenririx.SPNotifications.SAWebJob.Actions
{
    public class RunScheduledAction : BaseScheduledAction
    {
        public RunScheduledAction(Quartz.IScheduler scheduler) : base(scheduler)
        {
        }

        /// <summary>
        /// Runs the action immediately; RunAsync receives true here and false from QuartzJob's
        /// scheduled path.
        /// </summary>
        public override async Task DoInternalWorkAsync(UnitOfWork unitOfWork, ScheduledAction scheduledAction)
        {
            ScheduledActionRunner2 schedulingBatch;
            // Each call builds its own runner, so no runner state carries over between actions,
            // and the unit of work is not passed to it.
            schedulingBatch = new ScheduledActionRunner2(scheduledAction);
            await schedulingBatch.RunAsync(true);
        }

    }
}
