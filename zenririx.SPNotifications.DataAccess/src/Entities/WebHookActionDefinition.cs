/*
 * Maps an indexed state key of at most 36 characters to an action type and an indexed source id.
 * It also has an optional expiration date, indexed for lookups by expiry.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public partial class WebHookActionDefinition
    {
        [Key]
        public int Id { get; set; }

        [Required]
        public ActionType ActionType { get; set; }

        [Required]
        [Index]
        [MaxLength(36)]
        public string StateKey { get; set; }

        [Required]
        [Index]
        public int SourceId { get; set; } 

        [Index]
        public DateTime? ExpirationDate { get; set; }
    }
}
