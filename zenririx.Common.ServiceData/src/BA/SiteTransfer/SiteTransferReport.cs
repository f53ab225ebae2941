/*
 * Collects the outcomes of a site transfer for one tenant and site, along with the solution ids
 * involved. Per-action totals are computed on each read from the outcome list.
 */
using System;
using System.Collections.Generic;

namespace zenririx.Common.ServiceData.BA.SiteTransfer
{
    public class SiteTransferReport
    {
        public Guid TenantId { get; set; }
        public string SiteUrl { get; set; }

        public List<Guid> SolutionIds { get; set; }

        public List<SiteTransferOutcome> Outcomes { get; set; }

        /// <summary>
        /// Each counter rescans Outcomes, so the totals always match the list as it stands now.
        /// Reading all five counters makes five passes.
        /// </summary>
        public int Added { get { return Count(SiteTransferAction.Added); } }
        public int Updated { get { return Count(SiteTransferAction.Updated); } }
        public int Skipped { get { return Count(SiteTransferAction.Skipped); } }
        public int Deleted { get { return Count(SiteTransferAction.Deleted); } }
        public int Failed { get { return Count(SiteTransferAction.Failed); } }

        public SiteTransferReport()
        {
            SolutionIds = new List<Guid>();
            Outcomes = new List<SiteTransferOutcome>();
        }

        private int Count(SiteTransferAction action)
        {
            int count = 0;
            // An empty list gives zero, and a null Outcomes list throws here.
            foreach (SiteTransferOutcome outcome in Outcomes)
            {
                if (outcome.Action == action) count++;
            }
            return count;
        }
    }
}
