/*
 * Carries the arguments of one Loop call as plain strings, RowLimit included.
 * LoopPlaceholderContext.ParseFunctionArguments fills it and hands it to LoopListManager.
 */
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext
{
    public class LoopParametersInfo
    {
        public string ListIdentifier { get; set; }
        public string Expression { get; set; }
        public string View { get; set; }
        public string Caml { get; set; }
        public string RowLimit { get; set; }
        public string FilterLookupField { get; set; }
    }
}
