using System;

namespace zenririx.SPApps.Common.ServerAPI.DTO.SM.Monitor
{
    /// <summary>
    /// Data Transfer Object for Check that tenant solutions updates are installed
    /// </summary>
    public class CheckWaitingDeploymentsResponseDTO
    {
        /// <summary>
        /// Is true then the tenant waiting solutions updates are installed in time
        /// </summary>
        public bool IsSuccessExecution
        {
            // Defaults to false, so an unset response reads as deployments not installed in time.
            get;
            set;
        }

        /// <summary>
        /// The update batch identifier
        /// </summary>
        public int BatchId
        {
            // Defaults to 0 when not set.
            get;
            set;
        }

        /// <summary>
        /// The tenant url where solution updates are execured
        /// </summary>
        public string TenantUrl
        {
            // Null unless set; names the tenant the batch belongs to.
            get;
            set;
        }

        /// <summary>
        ///  The deployment start time. Used for diagnostics purpose
        /// </summary>
        public DateTime? CreatedDate
        {
            // Nullable, so a missing creation time stays null instead of becoming
            // DateTime.MinValue.
            get;
            set;
        }
    }
}
