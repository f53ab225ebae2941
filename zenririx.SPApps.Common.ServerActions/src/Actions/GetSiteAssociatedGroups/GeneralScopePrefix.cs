namespace zenririx.SPApps.Common.ServerActions.Actions.GetSiteAssociatedGroups
{
    /// <summary>
    /// Written from its caller (GetSiteAssociatedGroupsAction): the name under which the action reads the
    /// evaluated URL of the other site, i.e. the JSON name of GetSiteAssociatedGroupsActionData.SiteUrl
    /// (the first commit does not show the value).
    /// </summary>
    internal static class GeneralScopePrefix
    {
        public const string LIST_FILTER_SCOPE_PREFIX = "SiteUrl";
    }
}
