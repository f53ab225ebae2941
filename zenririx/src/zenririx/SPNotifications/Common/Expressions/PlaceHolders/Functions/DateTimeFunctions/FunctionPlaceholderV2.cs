/*
 * Turns the argument text inside a placeholder key into a list of evaluated values that subclasses
 * read through Arguments. PrepareData runs the base preparation first, then prepares an inner list
 * expression built from the key. A true result means data was queued, so the caller must load it
 * and call again. Once nothing is pending, the list is evaluated and stored.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;
using System;
using System.Collections;

namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions.DateTimeFunctions
{
    public class FunctionPlaceholderV2 : PlaceHolderContext
    {
        /// <summary>
        /// Built from Key only once and kept, so later passes prepare the same parsed expression
        /// instead of re-parsing.
        /// </summary>
        Expression _argumentsExpression;
        IList _arguments;
        
        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource,
            PlaceHoldersContextsProvider placeHoldersProvider)
        {
            // Base loads come first; argument preparation waits until a pass where the base has
            // nothing pending.
            bool contextsLoaded = base.PrepareData(context, dataSource, placeHoldersProvider);

            if (!contextsLoaded)
            {
                if (CheckAndLoadArguments(context, dataSource, placeHoldersProvider))
                {
                    contextsLoaded = true;
                }
            }

            return contextsLoaded;
        }

        protected Expression ArgumentsExpression
        {
            get { return _argumentsExpression; }
            private set { _argumentsExpression = value; }
        }

        protected IList Arguments
        {
            get { return _arguments; }
            private set { _arguments = value; }
        }

        private bool CheckAndLoadArguments(ClientContext context, ExpressionDataSource dataSource,
            PlaceHoldersContextsProvider placeHoldersProvider)
        {
            object tmpResultValue;

            bool contextsLoaded = false;

            if (ArgumentsExpression == null)
            {
                // Takes the text between the first '(' and the last ')', so nested parentheses
                // inside arguments are kept.
                int argIndexStart = Key.IndexOf('(') + 1;
                int argIndexEnd = Key.LastIndexOf(')');
                // For example, Key "[[@Functions.GetFileContent('a.txt', false)]]" yields
                // "'a.txt', false". A key without '(' or ')' gives a negative length here, and
                // Substring throws.
                string arguments = Key.Substring(argIndexStart, argIndexEnd - argIndexStart).Trim();

                // Wrapping the arguments in brackets as a power expression makes them parse as one
                // list literal, e.g. "'a', 1" becomes "=['a', 1]".
                ArgumentsExpression = new Expression(new ExpressionModel(@"=[" + arguments + @"]"),
                    placeHoldersProvider
                );
            }

            // Arguments remain null while their own placeholders still need loading. Subclasses
            // must check the returned flag before reading them.
            if (ArgumentsExpression.PrepareDataForEvaluation(context, dataSource))
            {
                contextsLoaded = true;
            }
            else
            {
                // Runs only on a pass where nothing is left to load, so all placeholders inside
                // the arguments have their data.
                tmpResultValue = ArgumentsExpression.EvaluateExpression(dataSource).EvaluationResult;

                // Null or any non-list result is rejected. An empty list passes, and subclasses
                // then see Count 0.
                if (null == tmpResultValue || !(tmpResultValue is IList))
                    throw new ArgumentException("Arguments expression does not evaluate to a list for place holder " + Key);

                IList arguments = (IList)tmpResultValue;

                Arguments = arguments;
            }

            return contextsLoaded;
        }
    }
}
