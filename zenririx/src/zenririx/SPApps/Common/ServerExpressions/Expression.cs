/*
 * Scans an expression's code for {{...}} placeholders once, at construction, and later evaluates
 * the code with their values. A placeholder key starting with '=' or '{' is treated as a nested
 * expression: it gets its own Expression, cached per placeholder context and reused across calls,
 * and the prepare and evaluate methods recurse into it. A prepare call records the ClientContext
 * that Evaluate needs for external script loading. EvaluateExpression fills each placeholder's
 * value before evaluating the code itself.
 */
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using System.Collections.Generic;
using System;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions.ExpressionTypes;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public class Expression
    {
        string code;
        public const string CurrentExpressionVersion = "1.0.0.0";

        PlaceHoldersContextsProvider placeHoldersProvider;
        ExpressionFactory expressionFactory;
        /// <summary>
        /// Nested expressions per placeholder context, created lazily by
        /// ProcessIfExpressionIsPlaceholdersExpression.
        /// </summary>
        Dictionary<PlaceHolderContext, Expression> placeHolderExpressions;

        public Expression(ExpressionModel expression, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            this.code = expression.Code;
            this.placeHoldersProvider = placeHoldersProvider;
            this.expressionFactory = new ExpressionFactory();
            Placeholders = FindPlaceholders();
            placeHolderExpressions = new Dictionary<PlaceHolderContext, Expression>();
        }

        public IEnumerable<PlaceHolderContext> Placeholders { get; private set; }

        public ClientContext Context { get; private set; }

        /// <summary>
        /// Tracks brace depth so only outermost placeholders are collected, with their inner braces
        /// kept. For "a{{x{{y}}z}}b", the opening at 1 sets depth 1 and start 3. The inner pair
        /// lifts depth to 2 and back to 1. The close at 10 drops depth to 0 and moves the index to
        /// 12, and Substring(3, 12 - 2 - 3) yields "x{{y}}z". After a close the scan jumps to the
        /// next "{{", and an opening that is never closed yields nothing.
        /// </summary>
        List<PlaceHolderContext> FindPlaceholders()
        {
            List<string> findPlaceholders = new List<string>();
            int openingTagIndex = code.IndexOf("{{");
            int openingTagsCount = 0;
            int openingTagStartIndex = 0;
            while (openingTagIndex != -1 && openingTagIndex < code.Length - 1)
            {
                string codePart = code.Substring(openingTagIndex, 2);
                if (codePart == "{{")
                {
                    openingTagsCount++;
                    openingTagIndex += 2;
                    if (openingTagsCount == 1)
                    {
                        openingTagStartIndex = openingTagIndex;
                    }
                }
                else if (codePart == "}}")
                {
                    openingTagsCount--;
                    openingTagIndex += 2;
                    if (openingTagsCount == 0)
                    {
                        findPlaceholders.Add(code.Substring(openingTagStartIndex, openingTagIndex - 2 - openingTagStartIndex));
                        openingTagIndex = code.IndexOf("{{", openingTagIndex);
                    }
                }
                else
                {
                    openingTagIndex++;
                }
            }

            // Keys are sorted with the default string comparer and duplicates stay, so
            // "{{a}}{{a}}" gives two "a" entries.
            findPlaceholders.Sort();

            return findPlaceholders.Select(this.PlaceHolderContext).ToList();
        }

        /// <summary>
        /// Returns true when the code has at least one nested-expression placeholder, recursing
        /// into each one. Plain placeholders are not touched here.
        /// </summary>
        public bool PreparePlaceHoldersData(ClientContext context, ExpressionDataSource dataSource)
        {
            Context = context;
            bool isPlaceholdersRequest = false;
            ProcessIfExpressionIsPlaceholdersExpression((placeholder, expression) =>
            {
                isPlaceholdersRequest = true;
                expression.PreparePlaceHoldersData(context, dataSource);
            }, (placholder) =>
            {

            });
            return isPlaceholdersRequest;
        }

        public object Evaluate(ExpressionDataSource dataSource)
        {
            // Null, empty, "=null" and "{}" code is returned unchanged, without building an
            // evaluator. Whitespace-only code passes this check.
            if (string.IsNullOrEmpty(code) || code == "=null" || code == "{}") return code;

            ProcessIfExpressionIsPlaceholdersExpression((placeholder, expression) =>
            {
                expression.Evaluate(dataSource);
            }, (placholder) =>
            {
            });

            // A new evaluator is built from the code on every call, and test evaluation enables
            // it.
            var evaluationMethod = this.expressionFactory.CreateExpression(code);
            if (dataSource.TestEvaluation)
            {
                evaluationMethod.SetEnabled(true);
            }
            // The script loader is built on Context, which only the two prepare methods set, so
            // Context is null unless one of them ran first.
            IEvaluateExpressionArguments evaluateExpressionArguments = new EvaluateExpressionArguments()
            {
                Placeholders = Placeholders,
                ExternalScriptLoader = dataSource.SupportExternalResourceLoading ? new SharePointScriptLoader(Context) : null
            };
            return evaluationMethod.Evaluate(evaluateExpressionArguments);
        }
        /// <summary>
        /// Keys beginning with '=' or '{' go to ifPlaceHolder together with their nested
        /// Expression, which is built from the key text on first use. Empty and all other keys go
        /// to ortherwise.
        /// </summary>
        private void ProcessIfExpressionIsPlaceholdersExpression(Action<PlaceHolderContext, Expression> ifPlaceHolder, Action<PlaceHolderContext> ortherwise)
        {
            var placeholders = this.Placeholders.ToList();
            foreach (var placeholder in this.Placeholders)
            {
                var placeholderKey = placeholder.Key;
                if (placeholderKey.Length > 0 && (placeholderKey[0] == '=' || placeholderKey[0] == '{'))
                {
                    Expression expr = null;
                    if (!placeHolderExpressions.TryGetValue(placeholder, out expr))
                    {
                        placeHolderExpressions[placeholder] = new Expression(new ExpressionModel(placeholderKey), placeHoldersProvider);
                    }
                    ifPlaceHolder(placeholder, placeHolderExpressions[placeholder]);
                }
                else
                {
                    ortherwise(placeholder);
                }
            }
        }

        /// <summary>
        /// Lets every placeholder (and nested expression) prepare its data on the context.
        /// Returns true when one of them prepared something that needs the context's query run.
        /// </summary>
        public bool PrepareDataForEvaluation(ClientContext context, ExpressionDataSource dataSource)
        {
            Context = context;
            bool prepared = false;
            ProcessIfExpressionIsPlaceholdersExpression((placeholder, expression) =>
            {
                // |= does not short-circuit, so every placeholder's preparation runs even after
                // one has returned true.
                prepared |= expression.PrepareDataForEvaluation(context, dataSource);
            }, (placeholder) =>
            {
                prepared |= placeholder.PrepareData(context, dataSource, placeHoldersProvider);
            });
            return prepared;
        }

        /// <summary>
        /// Gives each placeholder its value from the data source (a nested expression's result
        /// becomes its placeholder's value), then evaluates the code. Empty code is not evaluated.
        /// </summary>
        public ExpressionEvaluationResult EvaluateExpression(ExpressionDataSource dataSource)
        {
            var result = new ExpressionEvaluationResult();
            // Whitespace-only code counts as empty here, and EvaluatedWithExpression stays false.
            if (IsEmptyExpressionCode())
            {
                // An empty setting reads as empty text, not as the default's bare object.
                result.EvaluationResult = string.Empty;
                return result;
            }
            ProcessIfExpressionIsPlaceholdersExpression((placeholder, expression) =>
            {
                // A nested expression's result becomes the placeholder's value before the outer
                // code runs, so inner levels are resolved first.
                placeholder.Value = expression.EvaluateExpression(dataSource).EvaluationResult;
            }, (placeholder) =>
            {
                placeholder.Evaluate(dataSource);
            });
            result.EvaluationResult = Evaluate(dataSource);
            result.EvaluatedWithExpression = true;
            return result;
        }

        public bool IsEmptyExpressionCode()
        {
            return string.IsNullOrWhiteSpace(this.code);
        }
        /// <summary>
        /// Resolves a key through the shared provider, which every nested Expression also receives.
        /// </summary>
        private PlaceHolderContext PlaceHolderContext(string key)
        {
            return placeHoldersProvider.GetPlaceHolderContextByKey(key);
        }
    }
}
