namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation
{
    /// <summary>
    /// Telemetry property names of a batch that failed on a SharePoint limit, and the source it is logged under.
    /// </summary>
    public static class SPLimitExceedsExceptioConstants
    {
        public const string ID = "SPLimitExceeds";
        public const string SOURCE = "BatchValueLoader";
        public const string XML = "QueryXml";
        public const string PAGINGINFO = "PagingInfo";
        public const string LISTID = "ListId";
    }
}
