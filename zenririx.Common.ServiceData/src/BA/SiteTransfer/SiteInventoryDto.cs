/*
 * Data shapes for one site's inventory. A header holds the tenant, site, backend version and
 * generation time, with lists of solution ids and per-configuration items. Each item carries its
 * family and correlation key, target and source locations, an optional reference and trigger, and
 * lifecycle and error flags.
 */
using System;
using System.Collections.Generic;

namespace zenririx.Common.ServiceData.BA.SiteTransfer
{
    public class SiteInventoryDto
    {
        public Guid TenantId { get; set; }
        public string SiteUrl { get; set; }
        public string BackendVersion { get; set; }
        public DateTime GeneratedUtc { get; set; }

        public List<Guid> SolutionIds { get; set; }
        public List<SiteInventoryItem> Configurations { get; set; }

        /// <summary>
        /// Both lists start empty, so callers can add to them at once without null checks.
        /// </summary>
        public SiteInventoryDto()
        {
            SolutionIds = new List<Guid>();
            Configurations = new List<SiteInventoryItem>();
        }
    }

    public class SiteInventoryItem
    {
        public string Family { get; set; }
        public string CorrelationKey { get; set; }
        public Guid SolutionId { get; set; }
        public string WebUrl { get; set; }
        public string Title { get; set; }

        public string TargetListUrl { get; set; }
        public string TargetColumnName { get; set; }
        public string SourceListUrl { get; set; }

        /// <summary>
        /// Null means the item has no reference id; Trigger below is null in the same way when no
        /// trigger is set.
        /// </summary>
        public Guid? ReferenceId { get; set; }
        public ServiceData.TriggeringActions.TriggeredActions.TriggerType? Trigger { get; set; }

        public bool Disabled { get; set; }
        public bool Initializing { get; set; }
        public bool InitializationCompleted { get; set; }
        public bool Disabling { get; set; }

        public bool HasErrors { get; set; }
        public string Error { get; set; }
        public int ItemsProcessed { get; set; }
    }
}
