/*
 * Configuration of an aggregation calculation. The constructor sets the inherited CalculationType
 * to Aggregation, and the class adds a type id, filter, source lookup column and relationship
 * mode.
 */
namespace zenririx.Common.ServiceData.Calculations.Aggregations
{
    public class AggregationConfigurationModel : CalculationListsContainerModel
    {
        public AggregationConfigurationModel()
        {
            this.CalculationType = CalculationType.Aggregation;
        }
        public int TypeId { get; set; }
        public string Filter { get; set; }
        public string SourceLookupColumnName { get; set; }
        public RelationshipMode Relationship { get; set; }
    }
}
