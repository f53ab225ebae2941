/*
 * Holds the inputs for creating a service: vendor type, title and description, the package and
 * solution it belongs to, login credentials, a customer identifier and deployment inputs.
 */
namespace zenririx.Common.ServiceData.SolutionManagement;

using System;
using zenririx.Common.ServiceData.SelectiveDeployment;

public class CreateServiceModel
{
    public Enums.VendorType VendorType { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }

    public Guid PackageId { get; set; }
    public Guid SolutionId { get; set; }

    public string LoginName { get; set; }
    public string LoginPassword { get; set; }

    public Guid CustomerIdentifier { get; set; }

    /// <summary>
    /// The initial and update deployments each get their own inputs object, and either one stays
    /// null unless it is assigned.
    /// </summary>
    public DeploymentInputsDTO InitialDeploymentInputs { get; set; }
    public DeploymentInputsDTO UpdateDeploymentInputs { get; set; }
}
