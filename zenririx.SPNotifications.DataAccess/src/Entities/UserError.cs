/*
 * Logs one error message for a calculation, tagged with tenant, calculation type, calculation id
 * and a correlation id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class UserError
    {
        public UserError()
        {
            // UTC tick count, the same form as CalculationBase.ActionsToExecuteTime, so both can
            // be compared directly.
            Created = DateTime.Now.ToUniversalTime().Ticks;
        }
        
        [Key]
        public int Id { get; set; }
        public string TenantId { get; set; }

        [Index] 
        public int CalculationType { get; set; }
        [Index]
        public int CalculationId { get; set; }
        [Index]
        public Guid CorrelationId { get; set; }
        public string ErrorMessage { get; set; }

        [Required]
        [Index]
        public long Created { get; set; }
    }
}
