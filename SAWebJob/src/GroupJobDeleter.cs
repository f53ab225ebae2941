/*
 * Deletes every Quartz job in the group formed from the job-group prefix plus a given name, so all
 * jobs registered for one scheduled action go in one call.
 */
using Quartz;

using System;
using System.Threading.Tasks;
using System.Linq;
using Quartz.Impl.Matchers;

using zenririx.SPNotifications.SAWebJob;
using zenririx.SPNotifications.SAWebJob.Actions;

internal sealed class GroupJobDeleter
{
    private readonly IScheduler _scheduler;

    internal GroupJobDeleter(IScheduler scheduler)
    {
        _scheduler = scheduler;
    }

    internal async Task<bool> DeleteGroupJobsAsync(string groupName)
    {
        try
        {
            // The name passed in must be the same id used when scheduling
            // (CreateQuartzJobConfiguration appends the action id to the same prefix), or the
            // matcher finds nothing.
            var jobs = await _scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(Constants.QUARTZ_JOB_GROUP_NAME_PREFIX + groupName));
            var jobKeys = jobs.ToList();

            // The scheduler's own result for the whole key list is returned unchanged.
            return await _scheduler.DeleteJobs(jobKeys);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }
}
