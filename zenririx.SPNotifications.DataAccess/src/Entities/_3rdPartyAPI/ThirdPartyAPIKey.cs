/*
 * Stores a tenant's key for an external API together with its indexed type, a description and the
 * creator. An optional web URL selector of up to 256 characters is indexed for lookups.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities._3rdPartyAPI
{
    public class ThirdPartyAPIKey
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [Index]
        public Guid TenantId { get; set; }
        public string Description { get; set; }

        [Required]
        public string APIKey { get; set; }

        [Required]
        [Index]
        [MaxLength(256)]
        public string APIType { get; set; }
        public string Creator { get; set; }

        [Index]
        [MaxLength(256)]
        public string WebUrlSelector { get; set; }
    }
}
