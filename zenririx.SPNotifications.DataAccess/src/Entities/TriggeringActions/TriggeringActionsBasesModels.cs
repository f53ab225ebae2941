/*
 * Bases for triggering actions and their steps. The step base stores one ordered, titled step with
 * an optional condition and required configuration text, and keeps the action type as a name
 * string. TriggeringActionBase holds identity, target list, status, failure count, delete flags
 * and publish data, and it starts in NotStarted.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using zenririx.Common.ServiceData.Calculations;
using zenririx.Common.ServiceData.TriggeringActions;
using zenririx.SPApps.Common.ServerActions;

namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions
{
    public class TriggeringActionExecutingConfigurationsBase
    {
        [Key]
        public int Id { get; set; }

        [Required]
        public string Title { get; set; }

        public string Condition { get; set; }

        [Required]
        public int Order { get; set; }

        [MaxLength(50)]
        public string ActionTypeName { get; set; }

        [Required]
        public string ActionConfigurationInfo { get; set; }

        /// <summary>
        /// Stores the enum name, not its number, so stored rows keep their meaning if ActionTypes
        /// values are renumbered. Names longer than 50 characters do not fit the column.
        /// </summary>
        public void SetActionType(ActionTypes actionType)
        {
            this.ActionTypeName = actionType.ToString();
        }

        /// <summary>
        /// Parses ignoring case, so a name that differs only in case still matches; a null name
        /// throws ArgumentNullException and an unknown name throws ArgumentException.
        /// </summary>
        public ActionTypes GetActionType()
        {
            return (ActionTypes)Enum.Parse(typeof(ActionTypes), this.ActionTypeName, true);
        }
    }

    public class TriggeringActionBase : IRetrievableConfiguration,
        ISoftDelete,
        ITargetableConfiguration,
        IInitializationStateInfo
    {
        [Required]
        [MaxLength(150)]
        public string Title { get; set; }

        [MaxLength(256)]
        public string Description { get; set; }

        [Index]
        public Guid SolutionId { get; set; }

        public Guid TenantId { get; set; }

        [Required]
        public string WebUrl { get; set; }

        [Required]
        [Index]
        [MaxLength(256)]
        public string TargetListUrl { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        [Required]
        public ActionStatus Status { get; set; }

        public int FailureCount { get; set; }

        [Index]
        public bool NeedToDelete { get; set; }

        [Index]
        public bool IsDeleted { get; set; }

        public bool Disabled { get; set; }
        public virtual Guid CustomerIdentifier { get; set; }

        /// <summary>
        /// Not mapped, so its value comes only from constructors such as ScheduledAction's.
        /// </summary>
        [NotMapped]
        public TriggeringActionType Type { get; set; }

        public int? PublishDataId { get; set; }
        [ForeignKey(nameof(PublishDataId))]
        public PublishData PublishData { get; set; }

        public int? DeploymentContextType { get; set; }

        public string Info { get; set; }

        public TriggeringActionBase()
        {
            this.Status = ActionStatus.NotStarted;
        }
    }
}
