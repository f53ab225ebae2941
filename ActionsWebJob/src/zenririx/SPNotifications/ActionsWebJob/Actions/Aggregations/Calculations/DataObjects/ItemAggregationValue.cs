/*
 * Pairs a list item id with an untyped aggregated value.
 */
namespace zenririx.SPNotifications.ActionsWebJob.Actions.Aggregations.Calculations.DataObjects
{
    public class ItemAggregationValue
    {
        public int ItemId { get; set; }

        public object Value { get; set; }
    }
}
