/*
 * Substitutes placeholder values straight into the expression text and returns the resulting
 * string, without running any script.
 */
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ExpressionTypes;
using System;
using System.Globalization;
using System.Linq;

sealed class PlaceholderExpression : ExpressionBase
{
	public PlaceholderExpression(string originalString) : base(originalString){}

	public override object Evaluate(IEvaluateExpressionArguments evaluateExpressionArguments)
	{
		foreach (var placeholder in evaluateExpressionArguments.Placeholders)
		{
			string placeholderValueToSubstitute = string.Empty;

			// Array items become invariant-culture strings and are joined. For example, { 1, 2.5 }
			// gives "1", the separator, then "2.5", never "2,5".
			if(placeholder.Value is object[])
			{
				var placeholderCodes = ((object[])placeholder.Value).Select(item => Convert.ToString(item, CultureInfo.InvariantCulture));
				placeholderValueToSubstitute = String.Join(CommonConsts.ArrayItemSeparator, placeholderCodes.ToArray());
			}
			else
			{
				placeholderValueToSubstitute = Convert.ToString(placeholder.Value, CultureInfo.InvariantCulture);
			}

			// expressionText itself is overwritten, so a later Evaluate on the same instance
			// starts from the already substituted text.
			expressionText = expressionText.Replace(ConstsStringExpression.Prefix + placeholder.Key + ConstsStringExpression.Postfix, placeholderValueToSubstitute);
		}
		
		return expressionText;
	}
}
