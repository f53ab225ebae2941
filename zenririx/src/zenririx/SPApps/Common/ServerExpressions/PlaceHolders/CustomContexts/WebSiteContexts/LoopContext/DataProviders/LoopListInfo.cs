/*
 * Describes how the loop list relates to the current item: its LoopListType and, for a sublist,
 * the internal name of the lookup field.
 */
namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders
{
    public class LoopListInfo
    {
        private LoopListType loopListType;
        private string lookupField = null;

        public LoopListType LoopListType { get => loopListType; set => loopListType = value; }
        public string LookupField { get => lookupField; set => lookupField = value; }
    }
}
