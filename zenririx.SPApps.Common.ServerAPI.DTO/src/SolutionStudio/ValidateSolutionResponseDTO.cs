namespace zenririx.SPApps.Common.ServerAPI.DTO.SolutionStudio
{
    /// <summary>
    /// Validate new 'zenririx.Solutions' list item response Data Transfer Object
    /// </summary>
    public class ValidateSolutionResponseDTO
    {
        /// <summary>
        /// Indicated that the listed items reference SPAppsTools API is already used by this tenant
        /// </summary>
        public bool IsValid { get; set; }
    }
}
