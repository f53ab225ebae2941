/*
 * Heartbeat row for one timer job instance with its job type and an online flag. The last beat
 * time is indexed for queries by time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities.TimerJobsHeartbeat
{
    public class TimerJobsHeartbeat
    {
        [Required]
        [MaxLength(128)]
        public string InstanceId { get; set; }

        [Required]
        public JobType JobType { get; set; }

        [Index]
        public DateTime LastHeartbeat { get; set; }

        public bool IsOnline { get; set; }
    }
}
