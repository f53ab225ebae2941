/*
 * Base for stored per-item aggregation results, keyed by the item and aggregation pair so each
 * item holds one value per aggregation. ParentItemId and IsFolder are indexed for lookups by
 * parent and by folder flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values
{
    public abstract class BaseValue
    {
        [Key]
        [Column(Order = 0)]
        public int ItemId { get; set; }

        [Key]
        [Column(Order = 1)]
        public int AggregationId { get; set; }

        [Index]
        public int ParentItemId { get; set; }

        [ForeignKey(nameof(AggregationId))]
        public Aggregation Aggregation { get; set; }

        [Index]
        public bool IsFolder { get; set; }
    }
}
