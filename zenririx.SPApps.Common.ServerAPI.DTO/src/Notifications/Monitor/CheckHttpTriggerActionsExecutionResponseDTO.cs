namespace zenririx.SPApps.Common.ServerAPI.DTO.Notifications.Monitor
{
    using System;

    /// <summary>
    /// Data Transfer Object for Check that http trigger actions executed successfully last n actions
    /// </summary>
    public class CheckHttpTriggerActionsExecutionResponseDTO
    {
        /// <summary>
        /// Is true then the n last actions executed successfully
        /// </summary>
        public bool IsSuccessExecution
        {
            // Defaults to false, so an unset response reads as a failed execution.
            get;
            set;
        }

        /// <summary>
        /// The triggered action id
        /// </summary>
        public int TriggeredActionId
        {
            // Defaults to 0 when not set, which cannot be told apart from an id of 0.
            get;
            set;
        }

        /// <summary>
        ///  The last action execiton start time. Used for diagnostics purpose
        /// </summary>
        public DateTime? ActionStartTime
        {
            // Nullable, so null marks that no start time was recorded for the action.
            get;
            set;
        }
    }
}
