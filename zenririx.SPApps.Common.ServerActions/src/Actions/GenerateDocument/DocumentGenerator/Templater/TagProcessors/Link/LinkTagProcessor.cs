/*
 * Turns a Link tag's parenthesised arguments into an expression stored under the tag's unique name
 * in the current scope, and returns a placeholder for that name. Arguments that start with the
 * NotTagPlaceholderValue prefix are wrapped whole as "@(" with the delimiters. Otherwise each
 * argument becomes a "name": value member of an object "=({...})".
 */
using System;
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Link
{
    public class LinkTagProcessor : BaseTagsProcessor
    {
        #region [Ctor]
        public LinkTagProcessor(List<List<ScopeData>> globalScope) : base(SupportedTags.Link, globalScope) { }
        #endregion [Ctor]

        #region [Methods]

        public override string Process(string tag, string tagName, List<ScopeData> currentScope)
        {
            // The tag name "link" is dropped before the brackets are searched for.
            string tagContent = tag.Substring(4).Trim();
            string expression = string.Empty;

            // The first '(' and the last ')' bound the argument list, so any parentheses nested
            // inside it are kept.
            int leftIndex = tagContent.IndexOf('(');
            int rightIndex = tagContent.LastIndexOf(')');

            if (leftIndex == -1 || rightIndex == -1)
            {
                string err = leftIndex == -1 ? "до" : "после";
                throw new Exception("Тег @Link: отсутствует круглая скобка " + err + " списка параметров.");
            }

            string fragment = tagContent.Substring(leftIndex + 1, rightIndex - (leftIndex + 1)).Trim();
            // Arguments are split on every comma, so a value cannot contain one.
            string[] args = fragment.Split(',');

            expression = string.Empty;
            if (args.Length > 0)
            {
                if (fragment.StartsWith(TagPlaceholders.NotTagPlaceholderValue))
                {
                    expression = "@(" + Delimiters.StartDelimiter + fragment + Delimiters.EndDelimiter + ")";
                }
                else
                {
                    List<string> availableParameters = new List<string>() { Parameters.HrefParamName, Parameters.ClassParamName };

                    // Positional arguments take names in order: the first gets Href and the second
                    // gets Class. A third positional argument has no name and is skipped. For
                    // "item.Url, btn", both names are used.
                    for (int argIndex = 0; argIndex < args.Length; argIndex++)
                    {
                        string paramName = argIndex < availableParameters.Count ? availableParameters[argIndex] : string.Empty;
                        string paramValue = args[argIndex].Trim();
                        int indexEq = paramValue.IndexOf(TagPlaceholders.IfTagPlaceholderValue);

                        // Any argument containing the IfTagPlaceholderValue text is read as a name
                        // and a value. The name must be Href or Class; otherwise the whole
                        // argument is dropped, with no positional fallback.
                        if (-1 != indexEq)
                        {
                            paramName = paramValue.Substring(0, indexEq).Trim();

                            if (!availableParameters.Contains(paramName))
                            {
                                paramName = string.Empty;
                            }
                            else
                            {
                                paramValue = paramValue.Substring(indexEq + 1);
                            }
                        }

                        if (!string.IsNullOrEmpty(paramName))
                        {
                            if (!string.IsNullOrEmpty(expression))
                            {
                                expression = expression + ",";
                            }

                            // The value is emitted with the IfTagPlaceholderValue prefix inside
                            // the start and end delimiters; members after the first are preceded
                            // by a comma.
                            expression = expression + "\"" + paramName + "\": " + Delimiters.StartDelimiter + TagPlaceholders.IfTagPlaceholderValue + paramValue + Delimiters.EndDelimiter;
                        }
                    }
                    expression = "=({" + expression + "})";
                }
            }
            else
            {
                expression = "@()";
            }

            currentScope.Add(new ScopeData() { Key = tagName, Value = expression });
            return this.GetPlaceholder(string.Empty, tagName);
        }

        public override bool CanProcess(string tag)
        {
            string tagName = StringEnum.GetStringValue(this.Name);
            return tag.StartsWith(tagName);
        }
        #endregion [Methods]
    }
}
