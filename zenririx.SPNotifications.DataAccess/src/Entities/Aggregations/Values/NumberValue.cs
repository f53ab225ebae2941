/*
 * Stores a nullable double result per item and aggregation through IValueProvider.
 */
using zenririx.Common.ServiceData.Calculations.Aggregations;

namespace zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values
{
    public class NumberValue : BaseValue, IValueProvider<double?>
    {
        public double? Value { get; set; }
    }
}
