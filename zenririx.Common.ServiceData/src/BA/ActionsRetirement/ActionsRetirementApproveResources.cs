/*
 * Holds the alias, display name and approval link for one action, listed in
 * RetirementResultDTO.ApproveResources.
 */
namespace zenririx.Common.ServiceData.BA.ActionsRetirement
{
    public class ActionsRetirementApproveResources
    {
        public ActionsRetirementApproveResources()
        {
        }
        public string ActionAlias { get; set; }
        public string ApproveLink { get; set; }
        public string DisplayName { get; set; }
    }

}
