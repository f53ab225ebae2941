/*
 * Has no members. It registers the Solution node under the root placeholder context, so
 * placeholders can name it as their parent.
 */
using zenririx.Common.ServiceData;
using zenririx.SPApps.Common.ServerActions.Helpers;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerUtilities.Helpers;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts
{
    [PlaceHolderContextDefinition("Solution", ParentContext = typeof(CustomPlaceHoldersRootContext))]
    public class SolutionPlaceHolderContext : PlaceHolderContext
    {
        public SolutionPlaceHolderContext()
        {
        }
    }
}
