namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders
{
    /// <summary>
    /// How the items of a loop are found: every item of a list, the items of a list that point to
    /// the current item through a lookup field (a sub-list), or the items of a list unrelated to it.
    /// </summary>
    public enum LoopListType
    {
        List = 0,
        SubList = 1,
        NotRelatedList = 2
    }
}
