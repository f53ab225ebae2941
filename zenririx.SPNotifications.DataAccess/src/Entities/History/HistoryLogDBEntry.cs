/*
 * Two history-log entities share the columns of IHistoryLogDBEntry and differ only in the
 * configuration that owns each row. TAHistoryLog is tied to an int TriggeredActionId and records
 * the TriggerType. SAHistoryLog is tied to a Guid ScheduledActionId and records whether it was
 * triggered manually. Each maps the interface's object-typed ConfigurationId onto its own typed
 * column, so generic history code can read and set the owner without knowing which table it writes
 * to.
 */
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities.History
{   
    public class TAHistoryLog : IHistoryLogDBEntry
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }
        [Required]
        [Index]
        public int AttemptNumber { get; set; }
        [Required]
        public string ActionName { get; set; }
        [Index]
        public DateTime StartTime { get; set; }
        public DateTime? FinishTime { get; set; }
        public int? ExecutionTime { get; set; }
        [Required]
        public LogType LogType { get; set; }
        public string DataJSON { get; set; }

        /// <summary>
        /// Reading returns the int boxed. The setter unboxes straight to int, so assigning anything
        /// other than a boxed int, such as a long or a Guid, throws InvalidCastException.
        /// </summary>
        object IHistoryLogDBEntry.ConfigurationId { get => TriggeredActionId; set => this.TriggeredActionId = (int)value; }
        public TriggerType Trigger { get; set; }
        [Index]
        public int TriggeredActionId { get; set; }
        [Obsolete("To be deleted")]
        public bool NeedToDelete { get; set; }
    }

    public class SAHistoryLog : IHistoryLogDBEntry
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }
        [Required]
        [Index]
        public int AttemptNumber { get; set; }
        [Required]
        public string ActionName { get; set; }
        [Index]
        public DateTime StartTime { get; set; }
        public DateTime? FinishTime { get; set; }
        public int? ExecutionTime { get; set; }
        [Required]
        public LogType LogType { get; set; }
        public string DataJSON { get; set; }

        /// <summary>
        /// The setter unboxes to Guid, so only a boxed Guid is accepted. An int or a Guid in string
        /// form throws InvalidCastException.
        /// </summary>
        object IHistoryLogDBEntry.ConfigurationId { get => ScheduledActionId; set => this.ScheduledActionId = (Guid)value; }
        public bool TriggeredManually { get; set; }
        [Index]
        public Guid ScheduledActionId { get; set; }
        [Obsolete("To be deleted")]
        public bool NeedToDelete { get; set; }
    }
}
