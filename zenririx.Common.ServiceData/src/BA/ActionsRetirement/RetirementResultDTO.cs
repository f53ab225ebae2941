/*
 * Groups per-item retirement results with the approval resources for actions; both lists stay null
 * until assigned.
 */
namespace zenririx.Common.ServiceData.BA.ActionsRetirement
{
    using System.Collections.Generic;

    public class RetirementResultDTO
    {
        public RetirementResultDTO()
        {
        }

        public List<ActionRetirementResultDTO> ActionRetirementResults { get; set; }
        public List<ActionsRetirementApproveResources> ApproveResources { get; set; }
    }
}
