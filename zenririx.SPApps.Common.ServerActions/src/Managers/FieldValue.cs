/*
 * Pairs a SharePoint field with an expression evaluation result as its value.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Managers
{
    public class FieldValue
    {
        public Field Field { get; set; }
        public ExpressionEvaluationResult Value { get; set; }
    }
}
