/*
 * Database entity for a triggered action configuration on a target list, built on
 * TriggeringActionBase. It implements the shared interfaces for pending actions, retrievable
 * configurations, initialization state and notification dates, so generic code can handle it. Its
 * executing configurations hang off it as a list, and it can optionally link to a ChangeLog row.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.Diagnostics;
using zenririx.Common.ServiceData.TriggeringActions;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions
{
    public partial class TriggeredAction : TriggeringActionBase, IActionsToExecute, IRetrievableConfiguration, IInitCalculationInfo, IUserNotification
    {
        /// <summary>
        /// Every new instance gets Type Triggered and the current UTC time in ticks as
        /// ActionsToExecuteTime. Rows loaded from the database have that value replaced by the
        /// stored one.
        /// </summary>
        public TriggeredAction()
        {
            Type = TriggeringActionType.Triggered;
            ActionsToExecuteTime = DateTime.Now.ToUniversalTime().Ticks;
        }
        [Key]
        public int Id { get; set; }
        [Required]
        [Index]
        public Guid TargetListId { get; set; }
        public int ActionsToExecute { get; set; }
        [Required]
        public long ActionsToExecuteTime { get; set; }
        [Required]
        public TriggerType Trigger { get; set; }
        public int? ChangeLogId { get; set; }
        [ForeignKey("ChangeLogId")]
        public ChangeLog ChangeLog { get; set; }
        public virtual List<TriggeredActionExecutingConfigurations> ExecutingConfigurations { get; set; }
        public DateTime? LastNotifyDate { get; set; }
        [Index]
        public Guid ReferenceId { get; set; }
        public string DataJSON { get; set; }

        /// <summary>
        /// A fixed answer that does not depend on Trigger or any other field.
        /// </summary>
        public CalculationType GetCalculationType() => CalculationType.TriggeredActions;
    }
}
