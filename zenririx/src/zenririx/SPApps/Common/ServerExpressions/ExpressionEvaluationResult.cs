/*
 * Holds an expression's result. A new instance has a non-null placeholder object and a false flag
 * until an evaluation sets both.
 */
namespace zenririx.SPApps.Common.ServerExpressions
{
    public class ExpressionEvaluationResult
    {
        public ExpressionEvaluationResult()
        {
            EvaluatedWithExpression = false;
            EvaluationResult = new object();
        }

        public bool EvaluatedWithExpression { get; set; }

        public object EvaluationResult { get; set; }
    }
}
