/*
 * Request to change the SPFx version of one deployment, tagged with the acting user.
 */
namespace zenririx.Common.ServiceData.SolutionManagement
{
    using System;

    public class SPFxUpdateDeploymentModel
    {
        public Guid DeploymentId { get; set; }
        public string SPFxVersion { get; set; }
        public string CurrentUser { get; set; }
    }
}
