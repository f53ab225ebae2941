/*
 * Two lookup contracts for stored configurations. The first answers by solution id and web URL, or
 * lists a tenant's configurations at a URL except one whose id is typed object so int- or
 * Guid-keyed configurations fit. The second finds configurations and calculated fields by source
 * list, list URL and tenant, list id, or web URL and solution.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;

namespace zenririx.SPNotifications.DataAccess.Repositories.Configurations
{
    public interface IRetrieveConfigurationBaseRepository
    {
        bool IsConfiguredForSolutionAndWebUrl(Guid id, string webUrl);
        List<string> GetTargetsBySolutionIdAndWebUrl(Guid id, string webUrl);        
        IEnumerable<IRetrievableConfiguration> GetByWebUrlAndTenantIdExept(object id, Guid tenantId, string webUrl);
    }

    public interface ISourceListRetrieveConfigurationBaseRepository
    {
        IEnumerable<IRetrievableConfiguration> GetConfigurationsBySourceListIdAndWebUrl(Guid soourceListId, string webUrl);
        IList<CalculatedFieldModel> GetByListUrlAndTenant(Guid tenantId, string listUrl);
        IList<CalculatedFieldModel> GetByListId(Guid solutionId, string webUrl, Guid listId);
        IList<CalculatedFieldModel> GetByWebUrlAndSolutionId(Guid solutionId, string webUrl);
    }
}
