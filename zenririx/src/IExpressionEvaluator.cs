/*
 * Declares an evaluator that can be switched on or off and evaluates given arguments.
 */
using zenririx.SPApps.Common.ServerExpressions.ExpressionTypes;

internal interface IExpressionEvaluator
{
    bool IsEnabled();

    void SetEnabled(bool enabled);

    object Evaluate(IEvaluateExpressionArguments arguments);
}
