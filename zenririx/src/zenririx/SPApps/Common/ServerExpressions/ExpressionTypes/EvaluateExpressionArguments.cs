/*
 * Carries the inputs for evaluating an expression: the placeholder contexts and an external script
 * loader, both set by the caller after construction.
 */
using System.Collections.Generic;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;

namespace zenririx.SPApps.Common.ServerExpressions.ExpressionTypes
{
    public class EvaluateExpressionArguments : IEvaluateExpressionArguments
    {
        public EvaluateExpressionArguments() : base()
        {
        }

        public IEnumerable<PlaceHolderContext> Placeholders { get; set; }
        public IExternalScriptLoader ExternalScriptLoader { get; set; }
    }
}
