/*
 * Service definition that adds identity, vendor, company, description and the base, create, delete
 * and modify URLs to the shared definition. ServiceTenantDTO groups the service's deployments by
 * tenant URL, so deployments are reached through Tenants and then Deployments.
 */
using System;
using zenririx.Common.ServiceData.SelectiveDeployment;

namespace zenririx.Common.ServiceData.SolutionManagement;

public class ServiceDefinitionDTO : DefinitionBaseDTO
{
    public Guid Id { get; set; }
    public Guid SolutionId { get; set; }
    public Enums.VendorType VendorType { get; set; }
    public string CompanyName { get; set; }
    public string BaseServiceUrl { get; set; }
    public string CreateServiceUrl { get; set; }
    public string DeleteServiceUrl { get; set; }
    public string ModifyServiceUrl { get; set; }
    public string Description { get; set; }
    public ServiceTenantDTO[] Tenants { get; set; }
}

public class ServiceTenantDTO
{
    public string TenantUrl { get; set; }
    public SolutionDeploymentDTO[] Deployments { get; set; }
}
