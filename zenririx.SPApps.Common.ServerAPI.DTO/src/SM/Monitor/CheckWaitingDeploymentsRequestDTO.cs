namespace zenririx.SPApps.Common.ServerAPI.DTO.SM.Monitor
{
    /// <summary>
    /// Data Transfer Object for Check that tenant solutions updates are installed
    /// </summary>
    public class CheckWaitingDeploymentsRequestDTO
    {
        /// <summary>
        /// The time interval in minutes after tenant solution deployment start execution to check that it was completed in time
        /// </summary>
        public int TimeIntervalInMinutes { get; set; }
    }
}
