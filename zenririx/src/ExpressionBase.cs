/*
 * Base for expression evaluators: it keeps the raw expression text for subclasses and an enabled
 * flag that stays false until SetEnabled is called.
 */
using zenririx.SPApps.Common.ServerExpressions.ExpressionTypes;

abstract class ExpressionBase : object, IExpressionEvaluator
{
	/// <summary>
	/// PlaceholderExpressionBase reads this only when it first builds its engine, so it must be set
	/// before the first Evaluate.
	/// </summary>
	private bool enabled;
	protected string expressionText;

	#region IExpressionEvaluator

	public abstract object Evaluate(IEvaluateExpressionArguments evaluateExpressionArguments);

	public ExpressionBase(string originalExpressionString)
	{
		this.expressionText = originalExpressionString;
	}

	public bool IsEnabled()
	{
		return this.enabled;
	}

	public void SetEnabled(bool value)
	{
		this.enabled = value;
	}

	#endregion
}
