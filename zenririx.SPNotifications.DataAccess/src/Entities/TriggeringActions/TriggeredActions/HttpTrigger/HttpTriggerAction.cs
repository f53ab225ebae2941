/*
 * Database entity for one HTTP trigger request tied to a triggered action and a tenant. It tracks
 * the request's ActionStatus, optional creation and finish times, JSON data text and an optional
 * job instance id of up to 128 characters. IsDeleted is indexed and comes from ISoftDelete.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions.HttpTrigger
{
    public class HttpTriggerAction : ISoftDelete
    {
        [Key]
        public int Id { get; set; }
        [Required]
        public Guid TenantId { get; set; }
        [Required]
        public ActionStatus Status { get; set; }
        public int TriggeredActionId { get; set; }
        [ForeignKey("TriggeredActionId")]
        public TriggeredAction TriggeredAction { get; set; }
        public string DataJSON { get; set; }
        [Index]
        public bool IsDeleted { get; set; }
        public DateTime? CreatedTime { get; set; }
        [Index]
        public DateTime? FinishTime { get; set; }
        [MaxLength(128)]
        public string JobInstanceId { get; set; }

        /// <summary>
        /// ActionStatus.Processed has the same value as InProgress, so IsInProgress is true for it
        /// too. NotStarted, Completed and Postponed have no helper and must be compared with Status
        /// directly.
        /// </summary>
        public bool IsInProgress() => Status == ActionStatus.InProgress;
        public bool IsFailed() => Status == ActionStatus.Failed;
    }
}
