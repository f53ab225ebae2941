/*
 * Flat data carrier for one scheduled or triggered action configuration: target list, action data
 * as text, owning solution and tenant, timestamps and a disabled flag.
 */
using System;

namespace zenririx.Common.ServiceData.TriggeringActions
{
    public class TriggeringActionDTO
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string TargetListUrl { get; set; }
        public string ActionsData { get; set; }
        public string RetirementActionsData { get; set; }
        public Guid SolutionId { get; set; }
        public Guid TenantId { get; set; }
        public string WebUrl { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// Status is a raw integer, unlike TriggeringActionType below.
        /// </summary>
        public int Status { get; set; }
        public TriggeringActionType TriggeringActionType { get; set; }
        public bool Disabled { get; set; }
    }
}
