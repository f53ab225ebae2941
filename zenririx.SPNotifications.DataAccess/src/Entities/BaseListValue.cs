/*
 * Caches one field value of one list item under a change log, keyed by item, change log and field
 * name in that column order. It tracks delete and checkout flags and the last change token
 * applied. It also keeps the raw value, the value the service wrote and a loop counter. Subclasses
 * add shape-specific columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using zenririx.Common.ServiceData.Calculations.Aggregations;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public partial class BaseListValue : IValue
    {
        [Key]
        [Column(Order = 0)]
        public int ItemId { get; set; }

        [Key]
        [Column(Order = 1)]
        public int ChangeLogId { get; set; }
        [ForeignKey(nameof(ChangeLogId))]
        public ChangeLog ChangeLog { get; set; }

        [Key]
        [Column(Order = 2)]
        public string FieldName { get; set; }

        [Required]
        [Index]
        public bool MarkedForDelete { get; set; }

        [Required]
        public bool IsCheckedOut { get; set; }

        [Required]
        [Index]
        public long LastChangeLogToken { get; set; }

        public string RawValue { get; set; }

        public string ServiceSetValue { get; set; }

        [Required]
        public int ValueSetLoopCount { get; set; }
    }
}
