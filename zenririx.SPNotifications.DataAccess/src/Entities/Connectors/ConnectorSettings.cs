/*
 * Database entity for one connector's settings per tenant. The connector name, tenant id and
 * tenant URL are required and indexed, the solution id is optional and indexed, and DataJSON holds
 * any further data as free JSON text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities.Connectors
{
    public class ConnectorSettings
    {
        [Key]
        public int Id { get; set; }
        [Required]
        [MaxLength(50)]
        [Index]
        public string ConnectorName { get; set; }
        [Required]
        [Index]
        public Guid TenantId { get; set; }
        [Required]
        [MaxLength(256)]
        [Index]
        public string TenantUrl { get; set; }
        [Index]
        public Guid? SolutionId { get; set; }
        public string DataJSON { get; set; }
    }
}
