/*
 * Extends the app approval data with a solution id, the sites to approve and a sender, so one
 * connector approval carries the tenant and app identifiers together with these details.
 */
namespace zenririx.Common.ServiceData.BA.Connectors
{
    using System;
    using zenririx.Common.ServiceData.BA.Apps;
    public class ApproveConnectorModel : ApproveAppModel
    {
        Guid solutionId;
        /// <summary>
        /// Held as one string rather than a list of sites.
        /// </summary>
        string sitesToApprove;
        string sender;

        /// <summary>
        /// Sets nothing itself; the base constructor runs first and leaves the inherited fields at
        /// their defaults.
        /// </summary>
        public ApproveConnectorModel()
        {

        }

        public Guid SolutionId
        {
            get
            {
                return this.solutionId;
            }

            set
            {
                this.solutionId = value;
            }
        }

        public string SitesToApprove
        {
            get
            {
                return this.sitesToApprove;
            }

            set
            {
                this.sitesToApprove = value;
            }
        }

        public string Sender
        {
            get
            {
                return this.sender;
            }

            set
            {
                this.sender = value;
            }
        }
    }
}
