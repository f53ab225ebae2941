using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EntityFramework.DynamicFilters;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.DataAccess.Repositories.Configurations
{
    /// <summary>
    /// Base for configuration repositories. T must be both retrievable and targetable; derived
    /// classes supply the per-type queries.
    /// </summary>
    public abstract class RetrieveConfigurationBaseRepository<T> : GenericRepository<T>, IRetrieveConfigurationBaseRepository
        where T : class, IRetrievableConfiguration, ITargetableConfiguration
    {
        /// <summary>
        /// Must match the name the soft-delete dynamic filter is registered under on the context,
        /// or disabling it by name has no effect on this filter.
        /// </summary>
        private const string IsDeleted = "IsDeleted";
        /// <summary>
        /// Method returns targets by solution ID and web URL
        /// </summary>
        public List<string> GetTargetsBySolutionIdAndWebUrl(Guid id, string webUrl)
        {
            // Gives one URL per configuration, so duplicates remain when several configurations
            // target the same list.
            var res = this.GetBySolutionIdAndWebUrl(id, webUrl).Select(x => x.TargetListUrl).ToList();

            return res;
        }

        /// <summary>
        /// Method returns configurations by solution ID and web URL (including deleted)
        /// </summary>
        public List<T> GetBySolutionIdAndWebUrlIncludeDeleted(Guid solutionId, String webUrl)
        {
            // disable filter for check IsDeleted
            this.context.DisableFilter(IsDeleted);

            // The abstract query returns a loaded List, so rows are read while the filter is off.
            // A deferred query would be filtered again once the filter is re-enabled.
            List<T> res = this.GetBySolutionIdAndWebUrl(solutionId, webUrl);

            // enable filter again
            this.context.EnableFilter(IsDeleted);

            return res;
        }

        /// <summary>
        /// Method returns configurations by solution Id and web url
        /// </summary>
        public abstract List<T> GetBySolutionIdAndWebUrl(Guid solutionId, String webUrl);

        public abstract List<T> GetBySolutionIdAndListUrl(Guid solutionId, String webUrl, String listUrl);

        public abstract bool IsConfiguredForSolutionAndWebUrl(Guid id, string webUrl);
        /// <summary>
        /// Method returns configurations by PublishData Id
        /// </summary>
        public abstract List<T> GetByPublishDataId(Int32 id);

        /// <summary>
        /// Method returns target configuration by web URL and tenant Id, excluding the configuration with id provided
        /// </summary>
        public abstract IEnumerable<IRetrievableConfiguration> GetByWebUrlAndTenantIdExept(Object id, Guid tenantId, String webUrl);

        /// <summary>
        /// Method returns a dictionary targetted to a tenant and a site publish counntes for that tenant 
        /// </summary>
        public abstract Dictionary<string, int> GetSiteCountsForTenant(Guid tenantId);

        /// <summary>
        /// Gets a collection of GUIDs associated with a particular tenant 
        /// and a site, distinct by GUID
        /// </summary>
        public abstract List<Guid> GetSolutionIdsForTenantSite(Guid tenantId, string webUrl);

        /// <summary>
        /// Protected, so only derived repositories can construct it with a shared context.
        /// </summary>
        protected RetrieveConfigurationBaseRepository(NotificationsContext context)
            : base(context)
        { }
    }
}
