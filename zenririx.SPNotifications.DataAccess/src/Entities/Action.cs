/*
 * Stores one queued unit of work for a tenant: a status, a type, a hash, serialized data, a
 * failure count and timestamps. Each action is linked many-to-many with Lock rows through
 * Action.Locks and Lock.Actions. IsDeleted and FinishTime are indexed for filtering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class Action : ISoftDelete
    {
        public Action()
        {
            // Starts with an empty list, so locks can be added to a new action without a null
            // check.
            this.Locks = new List<Lock>();
        }

        [Key]
        public int Id { get; set; }

        [Required]
        public Guid TenantId { get; set; }

        public virtual ICollection<Lock> Locks { get; set; }

        [Required]
        public ActionStatus Status { get; set; }

        [Required]
        public ActionType ActionType { get; set; }

        /// <summary>
        /// Indexed and capped at 100 characters, so any hash stored here must fit that length.
        /// </summary>
        [Required]
        [Index]
        [MaxLength(100)]
        public string Hash { get; set; }

        public string ActionData { get; set; }

        public int FailureCount { get; set; }

        [Index]
        public bool IsDeleted { get; set; }
        public DateTime? CreatedTime { get; set; }
        [Index]
        public DateTime? FinishTime { get; set; }

        /// <summary>
        /// The web job instance that claimed the action; null while unclaimed.
        /// </summary>
        [MaxLength(128)]
        public string JobInstanceId { get; set; }

        public bool IsInProgress()
        {
            return this.Status == ActionStatus.InProgress;
        }

        public bool IsFailed()
        {
            return this.Status == ActionStatus.Failed;
        }
    }
}
