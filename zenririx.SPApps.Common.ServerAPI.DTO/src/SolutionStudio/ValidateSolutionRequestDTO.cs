namespace zenririx.SPApps.Common.ServerAPI.DTO.SolutionStudio
{
    using System;

    /// <summary>
    /// Validate new 'zenririx.Solutions' list item request Data Transfer Object
    /// </summary>
    public class ValidateSolutionRequestDTO
    {
        /// <summary>
        /// Tenant site identifier
        /// </summary>
        public Guid TenantId { get; set; }
        /// <summary>
        /// Tenant site url
        /// </summary>
        public string SiteUrl { get; set; }
        /// <summary>
        /// Solution id of 'zenririx.Solutions' list item that should be validated
        /// </summary>
        public Guid SolutionId { get; set; }
    }
}
