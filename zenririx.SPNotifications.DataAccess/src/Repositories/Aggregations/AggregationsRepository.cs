/*
 * Looks up aggregation configurations by tenant and target column, by id, or by source list and
 * web URL. Rows marked NeedToDelete are skipped in every lookup. It extends the calculation
 * configuration base repository and reports its kind as CalculationType.Aggregation.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.Common.ServiceData.Calculations;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations
{
	public class AggregationsRepository : RetrieveCalculationConfigurationBaseRepository<Aggregation>
	{
		public AggregationsRepository(NotificationsContext context) : base(context)
		{
		}

		public Aggregation GetAggregation(Guid tenantId, string aggregatedList, string aggregatedField)
		{
			// List URL and column name must match exactly. ChangeLog is loaded eagerly, and the
			// first match is returned, or null if there is none.
			return dbSet.Where(x => x.TenantId == tenantId
									&& x.TargetListUrl == aggregatedList
									&& x.TargetColumnName == aggregatedField
									&& !x.NeedToDelete)
						.Include(x => x.ChangeLog)
						.FirstOrDefault();
		}

		public Aggregation GetAggregationById(int id)
		{
			return dbSet.Where(x => x.Id == id && !x.NeedToDelete)
						.Include(x => x.ChangeLog)
						.FirstOrDefault();
		}

		public override IEnumerable<IRetrievableConfiguration> GetConfigurationsBySourceListIdAndWebUrl(Guid soourceListId, string webUrl)
		{
			// PublishData is included so the returned configurations carry it without further
			// queries.
			return dbSet.Where(x => x.SourceListId == soourceListId && x.WebUrl == webUrl && !x.NeedToDelete)
						.Include(x => x.PublishData)
						.ToList();
		}

		protected override CalculationType GetCalculationType()
		{
			return CalculationType.Aggregation;
		}
	}
}
