/*
 * Evaluates an expression as script. It strips the leading marker character and may wrap the body
 * as a script call. It then binds placeholders as engine variables, runs the text in the Jint
 * engine, and maps generated names left in the result back to the placeholder values.
 */
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ExpressionTypes;

sealed class ConcatExpression : PlaceholderExpressionBase
{
	public ConcatExpression(string originalString) : base(originalString) { }

	public override object Evaluate(IEvaluateExpressionArguments evaluateExpressionArguments)
	{
		// Substring(1) needs at least one character, so an empty expression text throws here.
		string result = expressionText.Substring(1);
		
		if(expressionText.StartsWith(ConstsCommon.PowerExpressionStart) && result.StartsWith(ConstsCommon.JavaScriptExpressionStart))
		{
			result = string.Concat(ConstsPowerExpressionString.MapPowerExpressionToJavaScriptExpressionPrefix, result.Trim(), ConstsCommon.JavaScriptExpressionEnd);
		}

		result = ReplacePlaceholders(result, evaluateExpressionArguments.Placeholders);
		object processedResult = GetEngine().Execute2(result);
		
		processedResult = ReplaceInValue(processedResult, evaluateExpressionArguments.Placeholders);
		return processedResult;
	}
}
