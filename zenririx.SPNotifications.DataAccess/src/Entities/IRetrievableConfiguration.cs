/*
 * Fields for locating and filtering stored configurations by solution, tenant, web URL and
 * customer. The contract also carries optional publish data and deployment context, plus disabled
 * and deletion flags.
 */
using System;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public interface IRetrievableConfiguration
    {
        Guid SolutionId { get; set; }
        Guid TenantId { get; set; }
        string WebUrl { get; set; }
        Guid CustomerIdentifier { get; set; }
        int? PublishDataId { get; set; }
        PublishData PublishData { get; set; }
        int? DeploymentContextType { get; set; }
        bool Disabled { get; set; }
        bool IsDeleted { get; set; }
        bool NeedToDelete { get; set; }
    }
}
