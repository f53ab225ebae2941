/*
 * Converts an aggregation value model into a CountValue row, which the shared value repository
 * then upserts.
 */
using System.Data.Entity.Migrations;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Models;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values
{
	public class CountValuesRepository : GenericValueRepository<CountValue>
	{
		public CountValuesRepository(NotificationsContext context) : base(context)
		{
		}

		protected override CountValue GetItem(AggregationValueModel model)
		{
		    // Only the ids, the aggregation and the folder flag are copied, and model.Value is not
		    // read.
		    return new CountValue
		    {
		        ItemId = model.ItemId,
		        ParentItemId = model.ParentId,
		        AggregationId = model.AggregationId,
		        IsFolder = model.IsFolder
		    };
		}
	}
}
