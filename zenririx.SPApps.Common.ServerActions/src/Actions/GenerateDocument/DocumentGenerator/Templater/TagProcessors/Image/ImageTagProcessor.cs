/*
 * Turns an Image tag's parenthesised arguments into an expression stored under the tag's unique
 * name in the current scope, and returns a placeholder for that name. When the argument list
 * starts with the NotTagPlaceholderValue prefix, it is passed through whole inside "@(" and the
 * delimiters. Otherwise it is parsed into named members.
 */
using System;
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Image
{
    /// <summary>
    /// Turns an image tag into the object "=({\"name\": value, ...})" built from positional or named parameters.
    /// </summary>
    public class ImageTagProcessor : BaseTagsProcessor
    {
        #region [Ctor]
        public ImageTagProcessor(List<List<ScopeData>> globalScope) : base(SupportedTags.Image, globalScope) { }
        #endregion [Ctor]

        #region [Methods]

        public override string Process(string tag, string tagName, List<ScopeData> currentScope)
        {
            // Skips the first five characters of the tag; the first '(' and the last ')' of the
            // rest bound the arguments.
            string tagContent = tag.Substring(5).Trim();
            string expression = string.Empty;

            int leftIndex = tagContent.IndexOf('(');
            int rightIndex = tagContent.LastIndexOf(')');

            if (leftIndex == -1 || rightIndex == -1)
            {
                string err = leftIndex == -1 ? "до" : "после";
                throw new Exception("Тег @Image: отсутствует круглая скобка " + err + " списка параметров.");
            }

            string fragment = tagContent.Substring(leftIndex + 1, rightIndex - (leftIndex + 1)).Trim();
            // The split happens on every comma, so an argument value cannot itself contain a
            // comma.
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
                    List<string> availableParameters = new List<string>() { Parameters.SrcParamName, Parameters.WidthParamName, Parameters.HeightParamName, Parameters.MinWidthParamName, Parameters.MaxWidthParamName, Parameters.MinHeightParamName, Parameters.MaxHeightParamName };

                    // An argument without a name is paired with availableParameters at its own
                    // position, so "a.Url, 100" maps to the Src and Width names. Positional
                    // arguments after the seventh get no name and are dropped.
                    for (int argIndex = 0; argIndex < args.Length; argIndex++)
                    {
                        string paramName = argIndex < availableParameters.Count ? availableParameters[argIndex] : string.Empty;
                        string paramValue = args[argIndex].Trim();
                        int indexEq = paramValue.IndexOf(TagPlaceholders.IfTagPlaceholderValue);

                        // Any argument containing the IfTagPlaceholderValue text is treated as
                        // named, even at a known position, and the text before it names the
                        // parameter. An unknown name empties paramName, so the argument is dropped
                        // rather than falling back to its position.
                        if (-1 != indexEq)
                        {
                            paramName = paramValue.Substring(0, indexEq).Trim();

                            if (-1 == availableParameters.IndexOf(paramName))
                            {
                                paramName = string.Empty;
                            }
                            else
                            {
                                // The value keeps everything after the character at indexEq; the
                                // name part and that one character are removed.
                                paramValue = paramValue.Substring(indexEq + 1);
                            }
                        }

                        if (!string.IsNullOrEmpty(paramName))
                        {
                            if (!string.IsNullOrEmpty(expression))
                            {
                                expression = expression + ",";
                            }

                            // Each kept argument becomes "name": followed by its value, prefixed
                            // by IfTagPlaceholderValue and wrapped in the delimiters. Members
                            // after the first are preceded by a comma.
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
