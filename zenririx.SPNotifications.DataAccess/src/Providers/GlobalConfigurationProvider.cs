/*
 * Creates its own UnitOfWork and queries three configuration repositories from it, aggregations,
 * calculated expressions and metadata inheritance, as if they were one source. The
 * single-configuration lookup walks the repositories in that fixed order and stops at the first
 * match. The GetAll methods append the results of all three repositories in the same order.
 * Disposing the provider disposes the UnitOfWork that the repositories come from.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Providers
{
    public class GlobalConfigurationProvider : IDisposable
    {
        /// <summary>
        /// The order of this list matters, because GetAnyTargetListConfiguration returns the
        /// configuration from the earliest repository that has one.
        /// </summary>
        private List<ISourceListRetrieveConfigurationBaseRepository> TargetListsRepositories;

        /// <summary>
        /// Created in the constructor and released only through Dispose.
        /// </summary>
        private UnitOfWork UnitOfWork;
        private bool disposed = false;

        public GlobalConfigurationProvider()
        {
            UnitOfWork = new UnitOfWork();

            TargetListsRepositories = new List<ISourceListRetrieveConfigurationBaseRepository>()
            {
                UnitOfWork.AggregationRepository,
                UnitOfWork.CalculatedExpressionRepository,
                UnitOfWork.MetadataInheritanceRepository
            };
        }

        /// <summary>
        /// Looks only at the first result from each repository, and returns null when none of the
        /// three repositories has a configuration for this list and web URL.
        /// </summary>
        public IRetrievableConfiguration GetAnyTargetListConfiguration(Guid listId, string webUrl)
        {
            IRetrievableConfiguration targetListConfiguration = null;
            foreach (ISourceListRetrieveConfigurationBaseRepository repository in TargetListsRepositories)
            {
                IRetrievableConfiguration configuration = repository.GetConfigurationsBySourceListIdAndWebUrl(listId, webUrl).FirstOrDefault();
                if (configuration != null)
                {
                    targetListConfiguration = configuration;
                    break;
                }
            }
            return targetListConfiguration;
        }

        /// <summary>
        /// Results keep repository order, aggregations first and metadata inheritance last, and are
        /// not deduplicated; with no matches the result is an empty list, not null.
        /// </summary>
        public List<CalculatedFieldModel> GetAllConfigurationsForList(Guid tenantId, string listUrl)
        {
            var configurations = new List<CalculatedFieldModel>();

            foreach (ISourceListRetrieveConfigurationBaseRepository repository in TargetListsRepositories)
            {
                configurations.AddRange(repository.GetByListUrlAndTenant(tenantId, listUrl));
            }

            return configurations;
        }

        /// <summary>
        /// Same concatenation as the tenant overload, but each repository filters by solution, web
        /// URL and list ID.
        /// </summary>
        public List<CalculatedFieldModel> GetAllConfigurationsForList(Guid solutionId, string webUrl, Guid listId)
        {
            var configurations = new List<CalculatedFieldModel>();

            foreach (ISourceListRetrieveConfigurationBaseRepository repository in TargetListsRepositories)
            {
                configurations.AddRange(repository.GetByListId(solutionId, webUrl, listId));
            }

            return configurations;
        }

        /// <summary>
        /// Collects every configuration of the solution on the given web, across all three
        /// repositories.
        /// </summary>
        public List<CalculatedFieldModel> GetAllConfigurationsForSolution(Guid solutionId, string webUrl)
        {
            var configurations = new List<CalculatedFieldModel>();

            foreach (ISourceListRetrieveConfigurationBaseRepository repository in TargetListsRepositories)
            {
                configurations.AddRange(repository.GetByWebUrlAndSolutionId(solutionId, webUrl));
            }

            return configurations;
        }

        /// <summary>
        /// When disposing is false nothing is released. The disposed flag is set either way, so any
        /// later call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    UnitOfWork.Dispose();
                }
            }
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
