/*
 * Answers per-site questions about action configurations tied to a solution, tenant and web url by
 * querying the inherited dbSet. Every query leaves out rows marked NeedToDelete. The two
 * tenant-scoped queries also leave out rows marked IsDeleted.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities.TriggeringActions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.Configurations
{
    public abstract class RetrieveActionConfigurationBaseRepository<T>
        : RetrieveConfigurationBaseRepository<T>
        where T : TriggeringActionBase, ITargetableConfiguration
    {
        protected RetrieveActionConfigurationBaseRepository(NotificationsContext context)
            : base(context)
        {
        }

        public override bool IsConfiguredForSolutionAndWebUrl(Guid id, string webUrl)
        {
            // True when any row for this solution and url is not marked NeedToDelete. Tenant is
            // not part of the match.
            return dbSet.Any(x => x.SolutionId == id && x.WebUrl == webUrl && !x.NeedToDelete);
        }

        public override Dictionary<string, int> GetSiteCountsForTenant(Guid tenantId)
        {
            // Grouping and counting run in the database. The dictionary is built in memory after
            // ToList. For example, three live rows for site A and one for site B give {A: 3, B:
            // 1}.
            return dbSet.Where(x => x.TenantId == tenantId && !x.NeedToDelete && !x.IsDeleted)
                .GroupBy(x => x.WebUrl)
                .Select(group => new
                {
                    group.Key,
                    count = group.Count()
                })
                .ToList()
                .ToDictionary(item => item.Key, item => item.count);
        }

        public override List<Guid> GetSolutionIdsForTenantSite(Guid tenantId, string webUrl)
        {
            // Distinct collapses several configurations of one solution on the same site into a
            // single id.
            return dbSet
                .Where(x => x.TenantId == tenantId && x.WebUrl == webUrl && !x.NeedToDelete && !x.IsDeleted)
                .Select(x => x.SolutionId)
                .Distinct()
                .ToList();
        }
    }
}
