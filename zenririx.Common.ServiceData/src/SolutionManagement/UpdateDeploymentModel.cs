/*
 * Request to update one deployment on behalf of the current user, with an optional package id and
 * optional deployment inputs.
 */
namespace zenririx.Common.ServiceData.SolutionManagement;

using System;

using zenririx.Common.ServiceData.SelectiveDeployment;

public class UpdateDeploymentModel
{
    public Guid DeploymentId { get; set; }
    public string CurrentUser { get; set; }
    public Guid? PackageId { get; set; }
    public DeploymentInputsDTO DeploumentInputs { get; set; }

    /// <summary>
    /// Sets both optional values to null, which is already their default.
    /// </summary>
    public UpdateDeploymentModel()
    {
        this.DeploumentInputs = null;
        this.PackageId = null;
    }
}
