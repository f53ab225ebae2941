/*
 * Holds the expression codes and the condition expression code for an evaluation action.
 */
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerUtilities;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions
{
    public class EvaluationActionData
    {
        public EvaluationActionData()
        {
            ExpressionCodes = new List<string>();
            // Both properties start empty rather than null, and stay that way until a setter
            // replaces them.
            ConditionExpressionCode = string.Empty;
        }

        public List<string> ExpressionCodes { get; set; }

        public string ConditionExpressionCode { get; set; }
    }
}
