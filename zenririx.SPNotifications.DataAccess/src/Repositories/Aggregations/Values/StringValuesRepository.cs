/*
 * Two repositories map an aggregation value model to a stored row. One keeps the value as text,
 * and the other keeps it as a nullable number. Both copy the item, parent, aggregation ids and the
 * folder flag unchanged.
 */
using System.Data.Entity.Migrations;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Models;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values
{
    public class StringValuesRepository : GenericValueRepository<StringValue>
    {
        public StringValuesRepository(NotificationsContext context) : base(context){
        }

        protected override StringValue GetItem(AggregationValueModel model)
		{
		    // A null model value stays null. Any other object is stored through its ToString form,
		    // so numbers and dates take the current culture's format.
		    return new StringValue
		    {
		        ItemId = model.ItemId,
		        ParentItemId = model.ParentId,
		        Value = model.Value?.ToString(),
		        AggregationId = model.AggregationId,
		        IsFolder = model.IsFolder
		    };
		}
    }

    /// <summary>
    /// Rows hold a nullable double, so a value that does not parse is kept as null rather than
    /// rejected.
    /// </summary>
    public class NumberValesRepository : GenericValueRepository<NumberValue>
    {
        public NumberValesRepository(NotificationsContext context) : base(context)
        {
        }

        protected override NumberValue GetItem(AggregationValueModel model)
        {
            // A null or unparsable value is stored as null; for example "12.5" gives 12.5 and
            // "abc" gives null. Parsing follows the current culture's number format.
            var parsed = double.TryParse(model.Value?.ToString(), out var parsedValue);

            return new NumberValue
            {
                ItemId = model.ItemId,
                ParentItemId = model.ParentId,
                Value = parsed ? parsedValue : (double?)null,
                AggregationId = model.AggregationId,
                IsFolder = model.IsFolder
            };
        }
    }
}
