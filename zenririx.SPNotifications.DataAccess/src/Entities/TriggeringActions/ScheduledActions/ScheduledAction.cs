/*
 * Stores cron-scheduled triggering actions and the ordered steps each one runs. ScheduledAction
 * adds a cron expression with readable text, a start time, a filter, a time zone and a
 * processed-item position to TriggeringActionBase. Each step points back through ScheduledActionId
 * and may point at a parent step. Back-references are skipped by the XML and JSON serializers, so
 * serializing a step does not loop through its owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using zenririx.Common.ServiceData.TriggeringActions;

namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions
{
    public partial class ScheduledActionExecutingConfigurations : TriggeringActionExecutingConfigurationsBase
    {
        [Required]
        public Guid ScheduledActionId { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        [ForeignKey(nameof(ScheduledActionId))]
        public virtual ScheduledAction ScheduledAction { get; set; }

        public int? ParentActionId { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        [ForeignKey(nameof(ParentActionId))]
        public virtual ScheduledActionExecutingConfigurations ParentAction { get; set; }
        public virtual List<ScheduledActionExecutingConfigurations> ParentActions { get; set; }
    }

    public class ScheduledAction : TriggeringActionBase
    {
        public ScheduledAction()
            : base()
        {
            this.Type = TriggeringActionType.Scheduled;
        }

        [Key]
        public Guid Id { get; set; }

        [Required]
        public string CronExpression { get; set; }

        [Required]
        public string CronHumanText { get; set; }

        [Required]
        public DateTime StartDateTime { get; set; }

        public string Filter { get; set; }
        public string TimeZoneId { get; set; }

        [Index]
        public int? ProcessedItemPosition { get; set; }

        /// <summary>
        /// Not mapped here, so the CustomerIdentifier declared by TriggeringActionBase gets no
        /// column for scheduled actions.
        /// </summary>
        [NotMapped]
        public override Guid CustomerIdentifier { get; set; }

        public virtual List<ScheduledActionExecutingConfigurations> ExecutingConfigurations { get; set; }
    }
}
