/*
 * Implements the Loop function. It repeats a template expression for each item of a SharePoint
 * list and returns one evaluated result per item. PrepareData records the caller's context as
 * parent loop data and limits nesting depth. GetParamsString cuts the <Loop>('…')</Loop> template
 * out of the raw parameters, stores it, and returns the remaining arguments. EvaluateFunction maps
 * those arguments to LoopParametersInfo, loads the items through LoopListManager, and evaluates
 * the stored template per item through LoopExpressionValuesManager. The instance fields carry
 * state between these calls.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DataProviders;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;
using zenririx.SPApps.Common.ServerUtilities.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext
{
    [PlaceHolderContextDefinition("Loop('List Url Or Title Or Id', 'Repeatable Template Expression', 'Caml Query', 'View', 'RowLimit', 'FilterLookupField')",
        Key = "[[@Loop('ListUrlOrTitleOrId', 'Repeatable Template Expression', 'Caml Query', 'View', 'RowLimit', 'FilterLookupField')]]",
        ExpandedByDefault = true, Group = PlaceholderGroup.BasicExpression, ParentContext = typeof(WebPlaceHolderContext))]
    public class LoopPlaceholderContext : FunctionV2PlaceHolderContext
    {
        /// <summary>
        /// Opening and closing tags that must wrap the repeatable template in the parameter string;
        /// GetParamsString searches for them followed or preceded by a quote and parenthesis.
        /// </summary>
        public static string SB_REPEAT_START = "<Loop>";
        public static string SB_REPEAT_END = "</Loop>";
        private string expression;
        /// <summary>
        /// Set in each PrepareData. Passed to the per-item evaluation so Loop.Count,
        /// Loop.CurrentIndex and Loop.Parent can reach this level.
        /// </summary>
        private LoopParentExpressionContextData parentLoopContextData;
        /// <summary>
        /// Null until the first evaluation. Each LoadData call receives the previous result and its
        /// return replaces it.
        /// </summary>
        private LoopData loopData;
        public LoopPlaceholderContext()
        {
        }

        private string Expression()
        {
            return this.expression;
        }

        private void Expression(string value)
        {
            this.expression = value;
        }

        private LoopParentExpressionContextData parentLoopContext()
        {
            return this.parentLoopContextData;
        }

        private void parentLoopContext(LoopParentExpressionContextData value)
        {
            this.parentLoopContextData = value;
        }

        private LoopData currentLoopData()
        {
            return this.loopData;
        }

        private void currentLoopData(LoopData value)
        {
            this.loopData = value;
        }

        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            parentLoopContext(new LoopParentExpressionContextData()
            {
                Context = context,
                DataSource = dataSource,
                PlaceHoldersProvider = placeHoldersProvider
            });
            // Level is 0 when the caller's data source has no parent loop data and rises by one
            // per link. Level 6 and above therefore throw, which allows the outermost loop plus
            // five nested ones.
            if (parentLoopContext().Level > 5)
            {
                throw new Exception(string.Format("Maximal nested loop count is {0}. Nesting more loops is forbidden.", 5));
            }

            return base.PrepareData(context, dataSource, placeHoldersProvider);
        }

        /// <summary>
        /// Relies on GetParamsString having already stored the template in expression, because
        /// ParseFunctionArguments copies it into the parameters.
        /// </summary>
        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            LoopParametersInfo loopParameters = ParseFunctionArguments(evaluatedArguments);
            LoopListManager loopListManager = new LoopListManager(this.ClientContext, dataSource, loopParameters);
            // Hands the previously loaded loop data back to LoadData and keeps the returned object
            // for the next evaluation and for the model below.
            currentLoopData(loopListManager.LoadData(currentLoopData()));

            // The template is evaluated with the placeholder provider that belongs to the loaded
            // list data, not with the caller's provider, so item placeholders resolve against the
            // looped list.
            ExpressionsData expressionsData = new ExpressionsData()
            {
                PlaceHoldersProvider = currentLoopData().PlaceHoldersContextsProvider
            };
            expressionsData.Expressions = new List<string>() { this.Expression() };
            // Placing this loop's parent data on the model is what lets placeholders inside the
            // template satisfy the parent-data checks of the Loop.* placeholders.
            var loopEvaluatePlaceholderModel = new LoopEvaluatePlaceholderModel()
            {
                CustomNormalizers = dataSource.CustomNormalizers,
                LoopParentExpressionContextData = parentLoopContext(),
                LoopData = currentLoopData(),
                TenantId = dataSource.TenantId,
                WebUrl = dataSource.WebUrl,
                SolutionId = dataSource.SolutionId
            };
            // The shared action context is optional here (the API's test evaluation has none). The
            // as-cast yields null when it is missing or the stored value has another type.
            dataSource.SharedData.TryGetValue(ExpressionsExecutionConstants.CONTEXT_DATA_KEY, out object contextData);
            var actionExecutionContextData = contextData as ActionsExecutionContextData;
            LoopExpressionValuesManager loopExpressionValuesManager = new LoopExpressionValuesManager(expressionsData, loopEvaluatePlaceholderModel, actionExecutionContextData);
            // Item data sources are built first and then evaluated. ToArray runs the evaluation
            // fully before the result is returned.
            loopExpressionValuesManager.BuildDataSourceValuesForListItem(this.ClientContext);
            var evaluated = loopExpressionValuesManager.EvaluateForListItems(this.ClientContext).ToArray();
            return evaluated;
        }

        /// <summary>
        /// Example: for 'Tasks', &lt;Loop&gt;('[[X]]')&lt;/Loop&gt;, '', '', '10', '' the
        /// expression becomes [[X]]. The space before the start tag and the comma after the end tag
        /// are cut with it, which leaves 'Tasks', '', '', '10', ''. LastIndexOf finds the outermost
        /// closing tag, so a nested Loop inside the template stays whole.
        /// </summary>
        protected internal override string GetParamsString()
        {
            var paramsString = base.GetParamsString();
            int loopBTag, loopETag;
            string startTag = $"{SB_REPEAT_START}('";
            string endTag = $"'){SB_REPEAT_END}";
            loopBTag = paramsString.IndexOf(startTag);
            loopETag = paramsString.LastIndexOf(endTag);
            if (loopBTag != -1 && loopETag != -1 && loopETag > loopBTag)
            {
                var expressionStartIndex = loopBTag + startTag.Length;
                var expressionLength = loopETag - loopBTag - startTag.Length;
                Expression(paramsString.Substring(expressionStartIndex, expressionLength).Trim());
                // Substring(0, loopBTag - 1) and the + 1 after the end tag each drop one separator
                // character. At least one character must therefore sit before the start tag and
                // one after the end tag.
                var leftSide = paramsString.Substring(0, loopBTag - 1);
                var rightside = paramsString.Substring(loopETag + endTag.Length + 1);
                return (leftSide + rightside).Trim();

            }
            else
                throw new Exception($"Invalid template found -{startTag} [Expression] {endTag} tags expected.");
        }

        /// <summary>
        /// The template has already been removed from the parameters, so the indices shift left by
        /// one against the definition: 0 list, 1 CAML, 2 view, 3 row limit, 4 lookup filter field.
        /// At least five arguments are required. Null arguments stay null.
        /// </summary>
        private LoopParametersInfo ParseFunctionArguments(object[] evaluatedArguments)
        {
            var retVal = new LoopParametersInfo()
            {
                ListIdentifier = evaluatedArguments[0]?.ToString(),
                Expression = this.Expression(),
                Caml = evaluatedArguments[1]?.ToString(),
                View = evaluatedArguments[2]?.ToString(),
                RowLimit = evaluatedArguments[3]?.ToString(),
                FilterLookupField = evaluatedArguments[4]?.ToString()
            };
            return retVal;
        }
    }
}
