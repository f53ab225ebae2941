/*
 * Join row that links one Aggregation to one Action by foreign keys. Each link has its own Id, so
 * one aggregation can own several queued actions.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities.Aggregations
{
    public class AggregationAction : IManyToManyActionProvider
    {
        [Key]
        public int Id { get; set; }

        public int AggregationId { get; set; }
        [ForeignKey(nameof(AggregationId))]
        public Aggregation Aggregation { get; set; }

        public int ActionId { get; set; }
        [ForeignKey(nameof(ActionId))]
        public Action Action { get; set; }
    }
}
