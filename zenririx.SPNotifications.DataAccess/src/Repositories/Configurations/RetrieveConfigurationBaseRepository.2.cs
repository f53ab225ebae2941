/*
 * Base for repositories of configurations that are both retrievable and targetable. Subclasses
 * supply the solution, list, publish-data and web URL queries, and this class builds two lookups
 * on them: target list URLs, and a query that also returns soft-deleted rows.
 */
using System.Collections.Generic;
using System.Linq;
using EntityFramework.DynamicFilters;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.DataAccess.Repositories.Configurations
{
    public abstract class RetrieveConfigurationBaseRepository<T> : GenericRepository<T>, IRetrieveConfigurationBaseRepository where T : class, IRetrievableConfiguration, ITargetableConfiguration
    {
        /// <summary>
        /// Name of the context's dynamic filter that hides deleted rows; it is switched off and on
        /// by this name.
        /// </summary>
        private const string IsDeleted = "IsDeleted";

        protected RetrieveConfigurationBaseRepository(NotificationsContext context) :
            base(context)
        {
        }

        public List<string> GetTargetsBySolutionIdAndWebUrl(System.Guid id, string webUrl)
        {
            // Gives one target list URL per configuration, including duplicates, in the order the
            // subclass returns them.
            return GetBySolutionIdAndWebUrl(id, webUrl)
                .Select(x => x.TargetListUrl)
                .ToList();
        }

        /// <summary>
        /// Gets all entities (action, aggregation or calculation) by the solution id and the web url with temporary disabled filter for deleted fields
        /// </summary>
        public List<T> GetBySolutionIdAndWebUrlIncludeDeleted(System.Guid solutionId, string webUrl)
        {
            // The filter is switched off on the shared context, so any other query that runs on it
            // before EnableFilter also sees deleted rows.
            context.DisableFilter(IsDeleted);
            // The result is a loaded List, so the rows are read while the filter is off; a
            // deferred query would only run after EnableFilter and would miss the deleted rows.
            List<T> result = GetBySolutionIdAndWebUrl(solutionId, webUrl);
            context.EnableFilter(IsDeleted);
            return result;
        }

        public abstract List<T> GetBySolutionIdAndWebUrl(System.Guid solutionId, string webUrl);
        public abstract List<T> GetBySolutionIdAndListUrl(System.Guid solutionId, string webUrl, string listUrl);
        public abstract bool IsConfiguredForSolutionAndWebUrl(System.Guid id, string webUrl);
        public abstract List<T> GetByPublishDataId(int id);
        public abstract IEnumerable<IRetrievableConfiguration> GetByWebUrlAndTenantIdExept(object id, System.Guid tenantId, string webUrl);
    }
}
