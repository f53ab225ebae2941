/*
 * Queries Aggregation configurations for the calculation retrieval base class, and every query
 * here skips rows flagged NeedToDelete. The lookup by tenant, target list URL and target column
 * and the lookup by id both load the change log. The source-list query loads publish data, and the
 * calculation type is reported as Aggregation.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;

namespace zenririx.SPNotifications.DataAccess.Repositories.Aggregations
{
    public class AggregationsRepository : RetrieveCalculationConfigurationBaseRepository<Aggregation>
    {
        public AggregationsRepository(NotificationsContext context) : base(context)
        {
        }

        public Aggregation GetAggregation(System.Guid tenantId, string aggregatedList, string aggregatedField)
        {
            // Returns the first match, or null if there is none; no ordering is applied, so if
            // several live rows share tenant, list and column, which one returns is not fixed.
            return dbSet
                .Where(x => x.TenantId == tenantId && x.TargetListUrl == aggregatedList && x.TargetColumnName == aggregatedField && !x.NeedToDelete)
                .Include(x => x.ChangeLog)
                .FirstOrDefault();
        }

        public Aggregation GetAggregationById(int id)
        { 
            return dbSet.Where(x => x.Id == id && !x.NeedToDelete)
                        .Include(x => x.ChangeLog)
                        .FirstOrDefault();
        }
        
        public override IEnumerable<IRetrievableConfiguration> GetConfigurationsBySourceListIdAndWebUrl(System.Guid soourceListId, string webUrl)
        {
            // ToList runs the query before the cast, so callers get loaded entities with
            // PublishData included.
            return dbSet.Where(x => x.SourceListId == soourceListId && x.WebUrl == webUrl && !x.NeedToDelete)
                .Include(x => x.PublishData)
                .ToList().Cast<IRetrievableConfiguration>();
        }

        protected override CalculationType GetCalculationType()
        {
            return CalculationType.Aggregation;
        }
    }
}
