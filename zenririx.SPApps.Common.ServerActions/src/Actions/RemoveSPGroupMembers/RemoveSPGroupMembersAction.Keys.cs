namespace zenririx.SPApps.Common.ServerActions.Actions.RemoveSPGroupMembers
{
    public partial class RemoveSPGroupMembersAction
    {
        // The keys under which the action reads its evaluated settings: their JSON names.
        private const string GroupKey = "Group";
        private const string MembersKey = "Members";
        private const string SiteUrlKey = "SiteUrl";
    }
}
