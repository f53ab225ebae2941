/*
 * Queries CalculatedExpression configurations for the calculation retrieval base class. The
 * lookups by tenant, list URL and field, and by id, load the column references with their
 * change-log columns and change logs. Other queries find expressions by reference id or by list id
 * and web URL, and the calculation type is reported as CalculatedExpression.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

namespace zenririx.SPNotifications.DataAccess.Repositories.CalculatedExpressions
{
    public class CalculatedExpressionRepository : RetrieveCalculationConfigurationBaseRepository<CalculatedExpression>
    {
        public CalculatedExpressionRepository(NotificationsContext context) : base(context)
        {
        }

        public CalculatedExpression GetExpression(System.Guid tenantId, string listUrl, string fieldName)
        {
            // Returns the first live expression matching tenant, target list URL and target
            // column, or null; no ordering is applied if several match.
            return dbSet
               .Include(x => x.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn))
               .Include(x => x.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn.ChangeLog))
               .FirstOrDefault(x => x.TenantId == tenantId && x.TargetListUrl == listUrl && x.TargetColumnName == fieldName && !x.NeedToDelete);
        }

        public CalculatedExpression GetExpressionById(int id)
        {
            // This lookup has no NeedToDelete condition, so flagged expressions are still returned
            // by id.
            return dbSet.Where(x => x.Id == id)
                        .Include(x => x.ChangeLogColumnRefs)
                        .Include(x => x.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn))
                        .Include(x => x.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn.ChangeLog))
                        .FirstOrDefault();
        }

        public IEnumerable<CalculatedExpression> GetExpressions(Int32[] refsIds)
        {

            // Keeps expressions that have at least one column reference whose Id is in refsIds; an
            // empty array gives an empty result.
            return dbSet
                .Where(x => x.ChangeLogColumnRefs.Any(chRef => refsIds.Contains(chRef.Id)) && !x.NeedToDelete)
                .ToArray();
        }

        

        protected override CalculationType GetCalculationType()
        {
            return CalculationType.CalculatedExpression;
        }

        public override IEnumerable<IRetrievableConfiguration> GetConfigurationsBySourceListIdAndWebUrl(Guid soourceListId, string webUrl)
        {
            // The source list id argument is compared with TargetListId; rows flagged NeedToDelete
            // are skipped, and ToList loads the rows with PublishData before the cast.
            return dbSet.Where(x => x.TargetListId == soourceListId && x.WebUrl == webUrl && !x.NeedToDelete)
                .Include(x => x.PublishData).ToList().Cast<IRetrievableConfiguration>();
        }
    }
}
