/*
 * Stores a text aggregation result per item and aggregation through IValueProvider.
 */
using zenririx.Common.ServiceData.Calculations.Aggregations;

namespace zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values
{
    public class StringValue : BaseValue, IValueProvider<string>
    {
        public string Value { get; set; }
    }
}
