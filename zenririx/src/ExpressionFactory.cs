/*
 * Picks an evaluator from the expression's start and end markers, falling back to
 * PlaceholderExpression when no other test matches.
 */
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ExpressionTypes;

sealed class ExpressionFactory
{
	public IExpressionEvaluator CreateExpression(string expression)
	{
		// This test runs first, so a power expression never reaches the script test. A null
		// expression throws here.
		if (expression.StartsWith(ConstsCommon.PowerExpressionStart))
		{
			return new ConcatExpression(expression);
		}

		if (expression.StartsWith(ConstsCommon.JavaScriptExpressionStart) && !expression.StartsWith(ConstsStringExpression.Prefix) && expression.EndsWith(ConstsCommon.JavaScriptExpressionEnd))
		{
			return new IncludeExpression(expression);
		}

		return new PlaceholderExpression(expression);
	}
}
