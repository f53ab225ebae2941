/*
 * Holds the identifiers of one Quartz job: the scheduled action it runs and its job and trigger
 * names and groups, which QuartzJob logs; QuartzJob uses the TriggerActionId property name as its
 * job data key.
 */
using System;

namespace zenririx.SPNotifications.SAWebJob.Execution.Quartz
{
    public class QuartzJobConfiguration
    {
        public QuartzJobConfiguration()
        {
        }

        internal QuartzJobConfiguration(Guid triggerActionId)
        {
            TriggerActionId = triggerActionId;
        }

        public Guid TriggerActionId { get; set; }

        public string JobName { get; set; }

        public string JobGroupName { get; set; }

        public string TriggerName { get; set; }

        public string TriggerGroupName { get; set; }
    }
}
