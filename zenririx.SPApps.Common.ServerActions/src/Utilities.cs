using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions
{
    /// <summary>
    /// Checks the actions make on collections and on the evaluation results of their expressions
    /// before they run.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// True when the collection is not null and holds at least one element.
        /// </summary>
        public static bool IsNotNullAndHasItem<T>(IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        /// <summary>
        /// True when the action got evaluation results to work with (the delete action runs only then).
        /// </summary>
        public static bool BaseCheckIfCrash(this List<ExpressionEvaluationResult> results)
        {
            return IsNotNullAndHasItem(results);
        }

        /// <summary>
        /// True when there are results.
        /// </summary>
        public static bool IsNotEmpty(this List<ExpressionEvaluationResult> results)
        {
            return IsNotNullAndHasItem(results);
        }

        /// <summary>
        /// True when there are results.
        /// </summary>
        public static bool HasElements(this List<ExpressionEvaluationResult> results)
        {
            return IsNotNullAndHasItem(results);
        }

        /// <summary>
        /// True when there are results and none of them is missing.
        /// </summary>
        public static bool AnyAndNotNull(this List<ExpressionEvaluationResult> results)
        {
            return IsNotNullAndHasItem(results) && results.All(result => result != null);
        }

        /// <summary>
        /// True when the results are missing or one of them is.
        /// </summary>
        public static bool AnyNull(this List<ExpressionEvaluationResult> results)
        {
            return results == null || results.Any(result => result == null);
        }
    }
}
