namespace zenririx.SPApps.Common.ServerAPI.DTO.Notifications.Monitor
{
    /// <summary>
    /// Data Transfer Object for Check that all Monitor actions executed successfully
    /// </summary>
    public class CheckActionsExecutionRequestDTO
    {
        /// <summary>
        /// The time interval in minutes after last successful execution to check that the action is running
        /// </summary>
        public int TimeIntervalInMinutes { get; set; }
    }
}
