/*
 * Base for placeholders that turn a tag such as Prefix(arg1, arg2) into HTML.
 * BuildArgumentsExpression parses the text inside the parentheses into a JSON object keyed by the
 * names in ExpressionTagProps. PrepareData wraps that JSON in a power expression once and prepares
 * it; Evaluate evaluates it and passes the resulting dictionary to the subclass's BuildHTML.
 * PrepareData must run before Evaluate, which relies on the stored expression.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Link
{
    public abstract class BaseHtmlPlaceHolderContext : PlaceHolderContext
    {
        /// <summary>
        /// Text that Key must begin with; it is cut off by length before the brackets are searched.
        /// </summary>
        protected abstract string ExpressionTagPrefix { get; }
        /// <summary>
        /// Ordered argument names. Positional argument i maps to entry i, and a named argument must
        /// use one of these names or it is dropped.
        /// </summary>
        protected abstract string[] ExpressionTagProps { get; }

        protected Expression ArgsExpresison { get; private set; }

        protected BaseHtmlPlaceHolderContext() { }

        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            // The argument expression is built once and reused on later prepare passes; as a power
            // expression in parentheses the JSON evaluates to an object.
            if (null == this.ArgsExpresison)
            {
                var tmpJson = this.BuildArgumentsExpression();
                this.ArgsExpresison = new Expression(new ExpressionModel("=(" + tmpJson + ")"), placeHoldersProvider);
            }

            return this.ArgsExpresison.PrepareDataForEvaluation(context, dataSource);
        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            string linkStr = String.Empty;
            object obj = this.ArgsExpresison.EvaluateExpression(dataSource).EvaluationResult;
            // A null evaluation result yields an empty string without calling BuildHTML.
            if (null != obj)
            {
                // A result that is not a string-keyed dictionary reaches BuildHTML as null.
                IDictionary<string, object> objDict = obj as IDictionary<string, object>;
                linkStr = this.BuildHTML(dataSource, objDict);
            }
            this.Value = linkStr;
        }
        protected string BuildArgumentsExpression()
        {
            int i;
            string argKey, argVal;
            int indexOfEqu;
            string mailMergedTagText;

            string resultJSON = @"{}";

            // The prefix is removed by its length alone, so Key must start with
            // ExpressionTagPrefix for the remaining text to be right.
            string exprStr = this.Key.Substring(this.ExpressionTagPrefix.Length).Trim();

            int indexOfOpenBracket = exprStr.IndexOf("(");
            int indexOfCloseBracket = exprStr.LastIndexOf(")");

            // A missing bracket throws with a message naming the missing character. When both are
            // missing, the message names '('.
            if (0 > indexOfOpenBracket || 0 > indexOfCloseBracket)
            {
                string missedBracket = (0 > indexOfOpenBracket) ? "(" : ")";
                throw new Exception("Incorrect Expression accelerator: " + this.Key + ". Expression: '" + this.ExpressionTagPrefix + " (...)'. Character '" + missedBracket + "' is absent.");
            }

            // Takes the trimmed text between the first '(' and the last ')'. Empty text leaves the
            // result as {}.
            mailMergedTagText = exprStr.Substring(indexOfOpenBracket + 1, indexOfCloseBracket - (indexOfOpenBracket + 1)).Trim();

            if (!string.IsNullOrEmpty(mailMergedTagText))
            {
                string[] paramsArr = mailMergedTagText.Split(',');
                if (0 < paramsArr.Length)
                {
                    if (mailMergedTagText.StartsWith("{"))
                    {
                        // Text starting with { is not split into arguments. The whole text becomes
                        // the string value of the first name; for example, with first name Url,
                        // "{a}" gives {"Url": "{a}"}.
                        resultJSON = @"{""" + this.ExpressionTagProps[0] + @""": """ + mailMergedTagText + @"""}";
                    }
                    else
                    {
                        Dictionary<string, object> resJSON = new Dictionary<string, object>();

                        string[] currProps = this.ExpressionTagProps;

                        for (i = 0; i < paramsArr.Length; i++)
                        {
                            // Each argument first takes the name at its position. With names [Url,
                            // Text], "a, b" gives Url=a and Text=b.
                            argKey = currProps[i];
                            argVal = paramsArr[i].Trim();

                            // An = makes the argument named: the text before it is the name and
                            // the text after it is the value, so "Text=Hi" sets Text to Hi at any
                            // position.
                            indexOfEqu = argVal.IndexOf("=");
                            if (-1 != indexOfEqu)
                            {
                                argKey = argVal.Substring(0, indexOfEqu).Trim();
                                if (!currProps.Contains(argKey))
                                {
                                    // An unknown name empties the key, so the argument is skipped
                                    // rather than falling back to its positional name.
                                    argKey = string.Empty;
                                }
                                else
                                {
                                    argVal = argVal.Substring(indexOfEqu + 1);
                                }
                            }

                            if (!string.IsNullOrEmpty(argKey))
                            {
                                // A later argument with the same name overwrites an earlier one.
                                resJSON[argKey] = argVal;
                            }
                        }

                        // Keys are written as they are and values are JSON-encoded as strings, for
                        // example {"Url":"a","Text":"Hi"}.
                        resultJSON = @"{" + string.Join(",", resJSON.Select(x => @"""" + x.Key + @"""" + @":" + JsonConvert.SerializeObject(x.Value))) + @"}";
                    }
                }
            }

            return resultJSON;
        }

        protected abstract string BuildHTML(ExpressionDataSource dataSource, IDictionary<string, object> evaluatedArgs);
    }
}
