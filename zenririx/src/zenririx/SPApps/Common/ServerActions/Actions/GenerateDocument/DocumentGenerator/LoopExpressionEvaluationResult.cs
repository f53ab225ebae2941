/*
 * Adds nothing to ExpressionEvaluationResult and only gives loop results their own type.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
	using zenririx.SPApps.Common.ServerExpressions;

	public class LoopExpressionEvaluationResult : ExpressionEvaluationResult
	{
		
	}
}
