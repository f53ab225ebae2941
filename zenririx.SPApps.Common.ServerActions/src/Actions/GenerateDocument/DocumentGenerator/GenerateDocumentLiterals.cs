using System.Collections.Generic;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    // Written from the callers (DocXExpressionValuesManager): the keys of the data source's item related and
    // shared data, as the loop placeholders read them (LoopListManager reads ItemRelatedData["ListId"], the
    // loop context reads SharedData[ExpressionsExecutionConstants.CONTEXT_DATA_KEY]).
    public static class Literals
    {
        public static class ItemRelatedOptions
        {
            public const string ListId = "ListId";
        }

        public static class ValuesManager
        {
            public const string ContextData = ExpressionsExecutionConstants.CONTEXT_DATA_KEY;
        }
    }

    /// <summary>
    /// Field types (TypeAsString) whose values the document generation normalizes with its own normalizers.
    /// </summary>
    public enum SupportedFieldTypes
    {
        Note,
        DateTime
    }

    /// <summary>
    /// A result made from an expression that gave plain text.
    /// </summary>
    public class RawExpressionEvaluationResult : ExpressionEvaluationResult
    {
    }
}
