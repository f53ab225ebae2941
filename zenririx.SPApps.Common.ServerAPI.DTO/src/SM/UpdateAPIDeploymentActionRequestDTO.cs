namespace zenririx.SPApps.Common.ServerAPI.DTO.SM
{
    using System;

    /// <summary>
    /// Data Transfer Request Object for updating 'API Deployment' schedule monitor action. Update reffers to change a 'package', that will be installed
    /// </summary>
    public class UpdateAPIDeploymentActionRequestDTO
    {
        /// <summary>
        /// The service id which will be updated
        /// </summary>
        public Guid ServiceId { get; set; }

        /// <summary>
        /// The solution id that will be deployed
        /// </summary>
        public Guid SolutionId { get; set; }

        /// <summary>
        /// True indicates that the latest available solution package will be used, otherwise the specified one will be used
        /// </summary>
        public bool UseLatestSolutionPackage { get; set; }

        /// <summary>
        /// The package id that will be deployed. This value will be used if 'UseLatestSolutionPackage' is false
        /// </summary>
        public Guid PackageId { get; set; }

    }
}
