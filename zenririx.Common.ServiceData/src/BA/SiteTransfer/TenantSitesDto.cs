/*
 * Summarizes a tenant's sites. Each site entry holds its URL, the families present and a stored
 * configuration count, and the tenant total sums those counts when it is read.
 */
using System;
using System.Collections.Generic;

namespace zenririx.Common.ServiceData.BA.SiteTransfer
{
    public class TenantSitesDto
    {
        public Guid TenantId { get; set; }
        public string BackendVersion { get; set; }
        public DateTime GeneratedUtc { get; set; }

        public List<TenantSiteItem> Sites { get; set; }

        public TenantSitesDto()
        {
            Sites = new List<TenantSiteItem>();
        }

        /// <summary>
        /// Recomputed on every get. Example: sites with counts 3 and 5 give 8, and no sites give 0.
        /// </summary>
        public int ConfigurationCount
        {
            get
            {
                int count = 0;
                foreach (TenantSiteItem site in Sites)
                {
                    count += site.ConfigurationCount;
                }
                return count;
            }
        }
    }

    public class TenantSiteItem
    {
        public string SiteUrl { get; set; }

        public List<string> Families { get; set; }

        public int ConfigurationCount { get; set; }

        public TenantSiteItem()
        {
            Families = new List<string>();
        }
    }
}
