/*
 * Reads calculated-field configurations of one type T from its DbSet and applies the same
 * soft-delete filters to every query. Queries scoped to a solution leave out only rows flagged
 * NeedToDelete, while the tenant-wide queries also leave out IsDeleted rows. The list-based
 * lookups turn their rows into CalculatedFieldModel objects through ToFieldModels, which stamps
 * each model with the calculation type the derived class returns. Derived classes also supply the
 * source-list query.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.Configurations
{
    /// <summary>
    /// Base for the calculated-field configurations (aggregations, calculated expressions, metadata
    /// inheritance): the lookups shared by their repositories, and the field models the global
    /// configuration provider lists. Derived classes name their calculation type and source-list query.
    /// </summary>
    public abstract class RetrieveCalculationConfigurationBaseRepository<T>
        : RetrieveConfigurationBaseRepository<T>, ISourceListRetrieveConfigurationBaseRepository
        where T : CalculationBase, ITargetListContainer
    {
        protected RetrieveCalculationConfigurationBaseRepository(NotificationsContext context)
            : base(context)
        {
        }

        public abstract IEnumerable<IRetrievableConfiguration> GetConfigurationsBySourceListIdAndWebUrl(Guid soourceListId, string webUrl);

        protected abstract CalculationType GetCalculationType();

        /// <summary>
        /// Disabled configurations are still returned; only NeedToDelete rows are left out.
        /// </summary>
        public override List<T> GetBySolutionIdAndWebUrl(Guid solutionId, string webUrl)
        {
            return dbSet.Where(x => x.SolutionId == solutionId && x.WebUrl == webUrl && !x.NeedToDelete).ToList();
        }

        public override List<T> GetBySolutionIdAndListUrl(Guid solutionId, string webUrl, string listUrl)
        {
            return dbSet.Where(x => x.SolutionId == solutionId && x.WebUrl == webUrl && x.TargetListUrl == listUrl && !x.NeedToDelete).ToList();
        }

        public override bool IsConfiguredForSolutionAndWebUrl(Guid id, string webUrl)
        {
            return dbSet.Any(x => x.SolutionId == id && x.WebUrl == webUrl && !x.NeedToDelete);
        }

        public override List<T> GetByPublishDataId(int id)
        {
            return dbSet.Where(x => x.PublishDataId == id && !x.NeedToDelete).ToList();
        }

        public override IEnumerable<IRetrievableConfiguration> GetByWebUrlAndTenantIdExept(object id, Guid tenantId, string webUrl)
        {
            var query = dbSet.Where(x => x.TenantId == tenantId && x.WebUrl == webUrl && !x.NeedToDelete && !x.IsDeleted);
            // A null id means there is nothing to exclude; otherwise the id is converted, so both
            // 5 and "5" leave out configuration 5, and a non-numeric string throws.
            if (id != null)
            {
                int currentConfigId = Convert.ToInt32(id);
                query = query.Where(x => x.Id != currentConfigId);
            }
            // The list is loaded first, and then each row is cast to IRetrievableConfiguration in
            // memory.
            return query.ToList().Cast<IRetrievableConfiguration>();
        }

        public override Dictionary<string, int> GetSiteCountsForTenant(Guid tenantId)
        {
            // Grouping and counting run in the query and the dictionary is built in memory, so
            // three rows on site A and one on site B give {A: 3, B: 1}.
            return dbSet.Where(x => x.TenantId == tenantId && !x.NeedToDelete && !x.IsDeleted)
                .GroupBy(x => x.WebUrl)
                .Select(group => new { group.Key, count = group.Count() })
                .ToList()
                .ToDictionary(item => item.Key, item => item.count);
        }

        public override List<Guid> GetSolutionIdsForTenantSite(Guid tenantId, string webUrl)
        {
            // Distinct keeps each solution once, however many configurations it has on the site.
            return dbSet.Where(x => x.TenantId == tenantId && x.WebUrl == webUrl && !x.NeedToDelete && !x.IsDeleted)
                .Select(x => x.SolutionId)
                .Distinct()
                .ToList();
        }

        public IList<CalculatedFieldModel> GetByListUrlAndTenant(Guid tenantId, string listUrl)
        {
            // Matches the list URL across every site of the tenant, with no web URL condition.
            return ToFieldModels(dbSet.Where(x => x.TenantId == tenantId && x.TargetListUrl == listUrl && !x.NeedToDelete));
        }

        public IList<CalculatedFieldModel> GetByListId(Guid solutionId, string webUrl, Guid listId)
        {
            return ToFieldModels(dbSet.Where(x => x.SolutionId == solutionId && x.WebUrl == webUrl && x.TargetListId == listId && !x.NeedToDelete));
        }

        public IList<CalculatedFieldModel> GetByWebUrlAndSolutionId(Guid solutionId, string webUrl)
        {
            return ToFieldModels(dbSet.Where(x => x.SolutionId == solutionId && x.WebUrl == webUrl && !x.NeedToDelete));
        }

        private IList<CalculatedFieldModel> ToFieldModels(IQueryable<T> configurations)
        {
            // The calculation type is read once and the rows are loaded before mapping, so the
            // projection runs in memory and every model gets the same type.
            var calculationType = GetCalculationType();
            return configurations.ToList().Select(x => new CalculatedFieldModel
            {
                CalculationId = x.Id,
                FieldName = x.TargetColumnName,
                ListUrl = x.TargetListUrl,
                Disabled = x.Disabled,
                CalculationType = calculationType,
                StateInfo = x.Info
            }).ToList();
        }
    }
}
