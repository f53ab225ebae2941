/*
 * Inputs given to an evaluation: the placeholder contexts to use and a loader that fetches
 * external script code.
 */
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions.ExpressionTypes
{
    public interface IEvaluateExpressionArguments
    {
        IEnumerable<PlaceHolderContext> Placeholders { get; }

        IExternalScriptLoader ExternalScriptLoader { get; }
    }
}
