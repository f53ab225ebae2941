/*
 * Pairs a SharePoint list item with a list of expression evaluation results.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions
{
    public class EvaluationActionResults
    {
        public EvaluationActionResults()
        {
            ExpressionsEvaluationResults = new List<ExpressionEvaluationResult>();
        }

        public ListItem Item { get; set; }

        /// <summary>
        /// It is declared nullable, but the constructor starts it as an empty list, so only a
        /// setter can make it null.
        /// </summary>
        public List<ExpressionEvaluationResult>? ExpressionsEvaluationResults { get; set; }
    }
}
