/*
 * Converts an aggregation value model into a DateTimeValue row, which the shared value repository
 * then upserts.
 */
using System.Data.Entity.Migrations;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations.Values;
using zenririx.SPNotifications.DataAccess.Models;
using System;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations.Values
{
	public class DateTimeValuesRepository : GenericValueRepository<DateTimeValue>
	{
		public DateTimeValuesRepository(NotificationsContext context) : base(context)
		{
		}

		protected override DateTimeValue GetItem(AggregationValueModel model)
		{
			// The as-cast gives null when Value is null or not a DateTime, so such values are
			// stored as null instead of throwing.
			var dateValue = model.Value as DateTime?;
			return new DateTimeValue
			{
				ItemId = model.ItemId,
				ParentItemId = model.ParentId,
				Value = dateValue,
				AggregationId = model.AggregationId,
				IsFolder = model.IsFolder
			};
		}
	}
}
