/*
 * Stores the current version of one list item under a change log, along with its moderation status
 * and a delete mark. It is keyed by item and change log, so each item has one row per log.
 */
using zenririx.Common.ServiceData.Calculations.Aggregations;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public class ListItemVersionValue : IValue
    {
        [Key]
        [Column(Order = 0)]
        public int ItemId { get; set; }

        [Key]
        [Column(Order = 1)]
        public int ChangeLogId { get; set; }

        [ForeignKey(nameof(ChangeLogId))]
        public ChangeLog ChangeLog { get; set; }

        [Required]
        public int VersionId { get; set; }

        [Required]
        public string VersionValue { get; set; }

        public ModerationStatus ModerationStatus { get; set; }

        [Required]
        [Index]
        public bool MarkedForDelete { get; set; }
    }
}
