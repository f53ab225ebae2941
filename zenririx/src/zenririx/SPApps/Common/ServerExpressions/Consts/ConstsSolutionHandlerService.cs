namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// Tokens a script path may start with: the host web URL, its server-relative URL, the site collection server-relative URL and the site collection URL (each Substring offset in SharePointScriptLoader is the token length).
    /// </summary>
    public static class ConstsSolutionHandlerService
    {
        public const string Prefix_SpHostUrl = "{SPHostUrl}/";
        public const string Prefix_SpHostUrlEnc = "{SPHostServerRelativeUrl}/";
        public const string Prefix_SpSite = "{SiteCollectionRelativeUrl}";
        public const string Prefix_SpSiteEnc = "{SiteCollUrl}";
    }
}
