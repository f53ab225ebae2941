namespace zenririx.SPApps.Common.ServerAPI.DTO.Notifications.Monitor
{
    using System;

    /// <summary>
    /// Data Transfer Object for Check that all Monitor actions executed successfully
    /// </summary>
    public class CheckActionsExecutionResponseDTO
    {
        /// <summary>
        /// Is true then the action executed successfully
        /// </summary>
        public bool IsSuccessExecution
        {
            // Defaults to false, so a response built without setting this reads as a failed
            // execution.
            get;
            set;
        }

        /// <summary>
        /// The action hash
        /// </summary>
        public string ActionHash
        {
            // Identifies the checked action by hash; null when not set.
            get;
            set;
        }

        /// <summary>
        ///  The last action execiton start time. Used for diagnostics purpose
        /// </summary>
        public DateTime? ActionStartTime
        {
            // Nullable so that an action with no recorded start can be told apart from one with a
            // real time.
            get;
            set;
        }
    }
}
