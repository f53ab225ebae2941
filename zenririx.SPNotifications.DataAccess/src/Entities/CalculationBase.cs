/*
 * Shared base of stored calculations. It holds tenant, web, solution and customer identity, delete
 * flags, a pending action count with its time, optional publish data and notification state. Type
 * is not mapped, so subclasses set it in their constructors and GetCalculationType returns it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public abstract class CalculationBase : IRetrievableConfiguration,
        ISoftDelete,
        IActionsToExecute,
        IInitCalculationInfo,
        IInitializationStateInfo,
        IUserNotification
    {
        protected CalculationBase()
        {
            // Stamps the current UTC time as DateTime ticks (100 ns each, so one second is
            // 10,000,000 ticks) rather than as a DateTime column.
            this.ActionsToExecuteTime = DateTime.Now.ToUniversalTime().Ticks;
            this.IncrementVersion = false;
        }

        [Key]
        public int Id { get; set; }

        [Required]
        [Index]
        public Guid TenantId { get; set; }

        [Required]
        [Index]
        [MaxLength(256)]
        public string WebUrl { get; set; }

        [Required]
        public Guid SolutionId { get; set; }

        [Required]
        public Guid CustomerIdentifier { get; set; }

        public string Info { get; set; }

        [Index]
        public bool NeedToDelete { get; set; }

        [Index]
        public bool IsDeleted { get; set; }

        [NotMapped]
        public CalculationType Type { get; set; }

        /// <summary>
        /// Count of actions still to run, paired with ActionsToExecuteTime, which holds a tick
        /// count and not a DateTime.
        /// </summary>
        public int ActionsToExecute { get; set; }

        [Required]
        public long ActionsToExecuteTime { get; set; }

        public int? PublishDataId { get; set; }
        [ForeignKey(nameof(PublishDataId))]
        public PublishData PublishData { get; set; }

        public int? DeploymentContextType { get; set; }

        public bool IncrementVersion { get; set; }

        public bool Disabled { get; set; }

        public DateTime? LastNotifyDate { get; set; }

        public CalculationType GetCalculationType()
        {
            return this.Type;
        }
    }
}
