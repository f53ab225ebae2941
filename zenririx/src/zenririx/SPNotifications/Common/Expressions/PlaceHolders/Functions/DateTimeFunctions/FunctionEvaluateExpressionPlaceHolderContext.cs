/*
 * Placeholder function that takes one string argument, parses it as an expression of its own and
 * uses that expression's result as its value. PrepareData checks the argument and prepares the
 * nested expression with the same provider and data source, and Evaluate then evaluates it.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;
using System;

namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions.DateTimeFunctions
{
    /// <summary>
    /// Keys are matched up to the '(' of PlaceholderBeginPart, so any argument text selects this
    /// type.
    /// </summary>
    [PlaceHolderContextDefinition("EvaluateExpression('expression code')", Key = PlaceholderBeginPart +
        "'expression code')]]", ParentContext = typeof(FunctionsPlaceHolderContext), AcceleratorsToUseIn = zenririx.Common.ServiceData.Calculations.CalculatedExpression.ExpressionAcceleratorType.All)]
    public class FunctionEvaluateExpressionPlaceHolderContext : FunctionPlaceholderV2
    {
        Expression _argumentsExpression;

        public const string PlaceholderBeginPart = "[[@Functions.EvaluateExpression(";

        Expression ArgumentsExpression
        {
            get { return _argumentsExpression; }
            set { _argumentsExpression = value; }
        }

        /// <summary>
        /// Returns true while something is still loading, either in the base class or in the nested
        /// expression. The argument is read only once the base returns false.
        /// </summary>
        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource,
            PlaceHoldersContextsProvider placeHoldersProvider)
        {
            bool contextsLoaded = base.PrepareData(context, dataSource, placeHoldersProvider);

            if (!contextsLoaded)
            {
                var arguments = Arguments;

                // Exactly one argument is allowed; a second one is an error, not ignored.
                if (1 != arguments.Count)
                    throw new ArgumentException("Wrong number of expected arguments for place holder " + Key + ". One arguments are expected");

                if (!(arguments[0] is string))
                    throw new ArgumentException("Wrong type of first argument for place holder " + Key + ". One arguments are expected");

                string script = (string)arguments[0];

                ArgumentsExpression = new Expression(new ExpressionModel(script), placeHoldersProvider);

                if (ArgumentsExpression.PrepareDataForEvaluation(context, dataSource))
                {
                    contextsLoaded = true;
                }
            }

            return contextsLoaded;
        }

        /// <summary>
        /// Needs an earlier PrepareData that got past the base step, because only that step sets
        /// ArgumentsExpression.
        /// </summary>
        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            object tmpResultValue = ArgumentsExpression.EvaluateExpression(dataSource).EvaluationResult;

            Value = tmpResultValue;
        }
    }
}
