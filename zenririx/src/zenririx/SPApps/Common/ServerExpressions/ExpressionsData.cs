/*
 * Bundles expression code strings with the placeholder provider that ExpressionValuesManager
 * shares across them.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public class ExpressionsData
    {
        public PlaceHoldersContextsProvider PlaceHoldersProvider { get; set; }
        public List<string> Expressions { get; set; }
    }
}
