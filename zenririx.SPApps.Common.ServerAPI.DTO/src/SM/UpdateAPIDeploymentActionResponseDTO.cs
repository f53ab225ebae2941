namespace zenririx.SPApps.Common.ServerAPI.DTO.SM
{
    using System;

    /// <summary>
    /// Data Transfer Response Object for updating 'API Deployment' schedule monitor action. Update reffers to change a 'package', that will be installed
    /// </summary>
    public class UpdateAPIDeploymentActionResponseDTO
    {
        /// <summary>
        /// The service id which was updated
        /// </summary>
        public Guid ServiceId { get; set; }

        /// <summary>
        /// The solution id that will be deployed
        /// </summary>
        public Guid SolutionId { get; set; }

        /// <summary>
        /// The package id that will be deployed
        /// </summary>
        public Guid PackageId { get; set; }

        /// <summary>
        /// The package name that will be deployed
        /// </summary>
        public string PackageName { get; set; }

        /// <summary>
        /// The package Version that will be deployed
        /// </summary>
        public string PackageVersion { get; set; }
    }
}
