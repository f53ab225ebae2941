/*
 * Base that ServiceDefinitionDTO and ManualOrderDTO extend: a name, a package with its list of
 * versions, and flags and option objects for initial and for update selective deployment.
 */
namespace zenririx.Common.ServiceData.SolutionManagement;

using System;
using zenririx.Common.ServiceData.SelectiveDeployment;

public class DefinitionBaseDTO
{
    public string Name { get; set; }

    public Guid PackageId { get; set; }
    public SolutionPackageDTO Package { get; set; }
    public SolutionPackageDTO[] PackageVersions { get; set; }
    public bool IsInitialSelectiveDeploymentUsed { get; set; }
    public bool IsUpdateSelectiveDeploymentUsed { get; set; }

    public DeploymentInputsDTO InitialDeploymentOptions { get; set; }
    public DeploymentInputsDTO UpdateDeploymentOptions { get; set; }
}
