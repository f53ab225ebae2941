/*
 * Result of running a query: the view fields, one dictionary per row mapping internal name to
 * value, a single Value string, a message and nullable error flags.
 */
using System.Collections.Generic;

namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public class RunQueryResults
    {
        public RunQueryResults()
        {
            // Value starts as the literal text "{null}", not a null reference; both lists start
            // empty.
            Value = "{null}";
            ViewFields = new List<ListField>();
            FieldValues = new List<Dictionary<string /* InternalName */, string /* Value */>>();
        }
        public List<ListField> ViewFields { get; set; }
        public string Value { get; set; }
        public List<Dictionary<string /* InternalName */, string /* Value */>> FieldValues { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Nullable, so null (never set) stays distinct from false.
        /// </summary>
        public bool? HasError { get; set; }
        public bool? HasLoadingItemsError { get; set; }
        public string LoadingItemsErrorMessage { get; set; }
    }
}
