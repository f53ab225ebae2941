namespace zenririx.SPApps.Common.ServerActions
{
    /// <summary>
    /// Names that stand for the site's associated groups in the users-or-groups settings of the
    /// permission and group actions; SiteGroupsProvider resolves them to the web's associated groups.
    /// </summary>
    public static class SpConstants
    {
        public const string GroupNameAssociatedOwners = "{AssociatedOwnerGroup}";
        public const string GroupNameAssociatedMembers = "{AssociatedMemberGroup}";
        public const string GroupNameAssociatedVisitors = "{AssociatedVisitorGroup}";
    }

    /// <summary>
    /// A users-or-groups value that holds this marker is looked up as a SharePoint group first
    /// (the associated group names of <see cref="SpConstants"/> hold it).
    /// </summary>
    public static class SPGroupMarkers
    {
        public const string SP_GROUP_MARKER = "{Associated";
    }
}
