/*
 * Named aggregation function; the flag restricts it to numeric calculations.
 */
namespace zenririx.SPNotifications.DataAccess.Entities.Aggregations
{
    public class AggregationFunction : DictionaryModel
    {
        public bool OnlyForNumberCalculations { get; set; }
    }
}
