using zenririx.Common.ServiceData.SelectiveDeployment;
using zenririx.Common.ServiceData.SolutionManagement.Enums;

namespace zenririx.Common.ServiceData.SolutionManagement
{
    /// <summary>
    /// This class contains the values to initiate the operation of Contribution Model C01. This operation is used to
    /// submit the creation request of a (type of) project or SharePoint site from the services API or forms that
    /// support it (ISD, Service Board SPO App or NewRules (Landing Page)) the first entry point of a project or SharePoint site life cycle.    
    /// </summary>
    public class AddOrderModel
    {
        /// <summary>
        /// The name of the type of Order. It corresponds to the Workspace nametype.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Identifier of the solution in SOLS parameter
        /// </summary>
        public System.Guid PackageId { get; set; }

        /// <summary>
        /// Identifier of the Service in Service Catalog Service List (MOD_Services)
        /// </summary>
        public System.Guid CustomerIdentifier { get; set; }

        /// <summary>
        /// Source of the Service (Hub or PWA)
        /// </summary>
        public VendorType VendorType { get; set; }

        /// <summary>
        /// Template and Generic Inputs for the Initial Deployment Pass
        /// </summary>
        public DeploymentInputsDTO InitialDeploymentInputs { get; set; }

        /// <summary>
        /// Template and Generic Inputs for the Update Deployment Pass
        /// </summary>
        public DeploymentInputsDTO UpdateDeploymentInputs { get; set; }
    }
}
