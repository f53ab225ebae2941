using zenririx.Common.ServiceData.SelectiveDeployment;
using System;

namespace zenririx.Common.ServiceData.SolutionManagement
{
    /// <summary>
    /// Class to define the parameters to call the Build Service Deployment Tree operation
    /// </summary>
    public class BuildServiceDeploymentTreeModel
    {
        /// <summary>
        /// Id of the Service Catalog entry
        /// </summary>
        public string ManualOrderDefinitionId { get; set; }

        /// <summary>
        /// Service Catalog fields obtained from the Contribution Model EXTOP01
        /// </summary>
        public Guid ServiceId { get; set; }

        /// <summary>
        /// Id of the Solution Package
        /// </summary>
        public Guid PackageId { get; set; }

        /// <summary>
        /// Template and Generic Inputs for the selected Deployment Pass
        /// </summary>
        public DeploymentInputsDTO DeploymentInputs { get; set; }

        /// <summary>
        /// True if for Initial Pass, False if for Update Pass
        /// </summary>
        public bool IsInitialDeployment { get; set; }
    }
}
