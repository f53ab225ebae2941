/*
 * Looks up calculated expressions by tenant, target list and column, by id, by referenced
 * change-log column, or by target list and web URL. Every query except the id lookup skips
 * expressions flagged NeedToDelete. The two single-result lookups eager-load the column references
 * with their columns and change logs.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;

namespace zenririx.SPNotifications.DataAccess.Repositories.CalculatedExpressions
{
    public class CalculatedExpressionRepository : RetrieveCalculationConfigurationBaseRepository<CalculatedExpression>
    {
        public CalculatedExpressionRepository(NotificationsContext context) : base(context)
        { }

        /// <summary>
        /// Method returns expression for the tenant, ListUrl and FieldName, excluding deleted ones
        /// </summary>
        public CalculatedExpression GetExpression(Guid tenantId, String listUrl, String fieldName)
        {
            // No ordering is applied, so if several unflagged expressions share tenant, list URL
            // and column name, which one is returned is unspecified; null when none match.
            CalculatedExpression res = dbSet
                .Include(x => x.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn))
                .Include(x => x.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn.ChangeLog))
                .FirstOrDefault(
                x => x.TenantId == tenantId &&
                     x.TargetListUrl == listUrl &&
                     x.TargetColumnName == fieldName && 
                     x.NeedToDelete == false);
            return res;
        }

        /// <summary>
        /// Method returns expression
        /// </summary>
        public CalculatedExpression GetExpressionById(int id)
        {
            // Unlike GetExpression, this does not exclude expressions flagged NeedToDelete, so a
            // flagged expression is still returned by id.
            CalculatedExpression res = dbSet
                .Where(x => x.Id == id)
                .Include(x => x.ChangeLogColumnRefs)
                .Include(x => x.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn))
                .Include(x => x.ChangeLogColumnRefs.Select(r => r.ChangeLogColumn.ChangeLog))
                .FirstOrDefault();
            return res;
        }

        /// <summary>
        /// Retrieves an array of CalculationExpression which references one of the column references supplied
        /// </summary>
        public IEnumerable<CalculatedExpression> GetExpressions(int[] refsIds)
        {
            // An expression qualifies if any of its column references has an id in refsIds; the
            // references themselves are not eager-loaded here.
            var res = dbSet.Where(x => x.ChangeLogColumnRefs.Any(chRef => refsIds.Contains(chRef.Id)) && !x.NeedToDelete).ToArray();
            return res;
        }
        protected override CalculationType GetCalculationType()
        {
            // Reports CalculationType.CalculatedExpression as the kind of configuration this
            // repository serves.
            return CalculationType.CalculatedExpression;
        }

        public override System.Collections.Generic.IEnumerable<IRetrievableConfiguration> GetConfigurationsBySourceListIdAndWebUrl(Guid soourceListId, string webUrl)
        {
            // The source list id is matched against each expression's TargetListId; PublishData is
            // eager-loaded and the results are materialised before being cast to the configuration
            // interface.
            var res = dbSet.Where(x => x.TargetListId == soourceListId
                                       && x.WebUrl == webUrl && !x.NeedToDelete).Include(x=>x.PublishData).ToList();
            return res.Cast<IRetrievableConfiguration>();
        }
    }
}
