namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts
{
    /// <summary>
    /// Base of the contexts over parts of SharePoint entities (groups, ...). What they load is kept
    /// in the shared data under their key followed by OLD_LIBRERY_SHARED_KEY.
    /// </summary>
    public class SPPartialEntitiesPlaceHolderContext : PlaceHolderContext
    {
        public const string OLD_LIBRERY_SHARED_KEY = "_SPPartialEntities";
    }
}
