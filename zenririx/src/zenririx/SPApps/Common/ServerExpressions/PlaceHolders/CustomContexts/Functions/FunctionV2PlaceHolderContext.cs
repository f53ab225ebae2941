/*
 * Base for function placeholders whose key has the form Name(args). PrepareData stores the client
 * context and the placeholder provider. Evaluate then takes the text between the first '(' and the
 * last ')', evaluates it as an array expression with that same provider, and passes the elements
 * to the subclass's EvaluateFunction, whose return becomes the placeholder value. PrepareData has
 * to run before Evaluate, because argument evaluation relies on the stored context and provider.
 */
using System;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions
{
    public abstract class FunctionV2PlaceHolderContext : PlaceHolderContext
    {
        protected ClientContext ClientContext { get; private set; }

        protected PlaceHoldersContextsProvider PlaceHoldersProvider { get; private set; }

        public FunctionV2PlaceHolderContext() { }

        /// <summary>
        /// Stores the context and provider for later use by EvaluateInternal, then returns whatever
        /// the base preparation returns.
        /// </summary>
        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            this.ClientContext = context;
            this.PlaceHoldersProvider = placeHoldersProvider;
            return base.PrepareData(context, dataSource, placeHoldersProvider);
        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            object[] args = this.EvaluateArguments(dataSource);

            this.Value = this.EvaluateFunction(dataSource, args);
        }

        protected abstract object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments);

        public object[] EvaluateArguments(ExpressionDataSource dataSource)
        {
            string paramsStr = this.GetParamsString();
            // Wrapping the arguments in brackets as a power expression makes "'a', 'b'" evaluate as
            // one array, so each comma-separated argument becomes one element.
            string arrStr = "=[" + paramsStr + "]";

            var evaluatedObj = this.EvaluateInternal(arrStr, dataSource);

            // A null result or any non-array result throws, so EvaluateFunction always receives an
            // array, which may be empty.
            if (evaluatedObj == null || !(evaluatedObj is Array))
            {
                throw new Exception($"Invalid function {this.Key} call.");
            }

            // Cast<object> boxes each element, so arrays of value types also become object[].
            return ((Array)evaluatedObj).Cast<object>().ToArray();
        }

        protected internal virtual string GetParamsString()
        {
            // For "Fn('a', 'b')" the start index falls just after the first '(' and the end index
            // at the last ')', so parentheses nested inside the arguments stay intact.
            int indexOpenBracket = this.Key.IndexOf('(') + 1;
            int indexCloseBracket = this.Key.LastIndexOf(')');

            if (-1 == indexOpenBracket || -1 == indexCloseBracket || indexOpenBracket >= indexCloseBracket)
            {
                throw new Exception($"Invalid function {this.Key} call.");
            }

            // Returns the trimmed text between the brackets, for example "'a', 'b'" for the key
            // above.
            return this.Key.Trim().Substring(indexOpenBracket, indexCloseBracket - indexOpenBracket).Trim();
        }

        public object EvaluateInternal(string expressionCode, ExpressionDataSource dataSource)
        {
            // A separate expression is built for the argument text and shares this context's
            // placeholder provider, so placeholders inside the arguments can resolve.
            var tmpEx = new Expression(new ExpressionModel(expressionCode), this.PlaceHoldersProvider);

            // Each time preparation returns true, the pending query is sent and preparation runs
            // again. The loop ends when it returns false, and only then is the expression
            // evaluated.
            while (tmpEx.PrepareDataForEvaluation(this.ClientContext, dataSource))
            {
                this.ClientContext.ExecuteQueryRetry();
            }

            return tmpEx.EvaluateExpression(dataSource).EvaluationResult;
        }
    }
}
