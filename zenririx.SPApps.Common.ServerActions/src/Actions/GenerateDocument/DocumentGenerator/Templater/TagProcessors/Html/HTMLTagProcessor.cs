/*
 * Handles the Html tag. It takes the first comma-separated parameter inside the outermost
 * parentheses as the fragment path, stores that path in the current scope under the tag's unique
 * name, and returns a placeholder for that name in place of the tag. CanProcess accepts only tags
 * that start with the tag's string value and have non-blank text between the first '(' and the
 * last ')'. Process can still throw when no path remains after parsing.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Html
{
    public class HTMLTagProcessor : BaseTagsProcessor
    {
        #region [Ctor]
        public HTMLTagProcessor(List<List<ScopeData>> globalScope) : base(SupportedTags.Html, globalScope) { }
        #endregion

        #region [Methods]

        /// <summary>
        /// Expects the parameters inside the outermost brackets. For content "a.b, MyClass" the
        /// stored expression is "a.b".
        /// </summary>
        public override string Process(string tag, string tagName, List<ScopeData> currentScope)
        {
            int start = tag.IndexOf('(') + 1;
            int end = tag.LastIndexOf(')');
            // Without a '(' IndexOf returns -1, so start becomes 0; end equal to start means empty
            // brackets, as in "()".
            if (start <= 0 || end <= start)
            {
                throw new Exception("Параметры не найдены.");
            }

            (string path, string class_name) = ParseParameters(tag.Substring(start, end - start).Trim());

            // Reached when only the word "text" or a leading comma is given: "(text)" or "(,
            // MyClass)" both leave the path empty.
            if (string.IsNullOrEmpty(path))
            {
                throw new Exception("Html-фрагмент не найден.");

            }


            // The stored value carries no delimiters of its own; it is the fragment's text (its
            // placeholders take their values) kept under the tag's unique name.
            string expression = path;

            currentScope.Add(new ScopeData() { Key = tagName, Value = expression });
            return this.GetPlaceholder(string.Empty, tagName);
        }

        /// <summary>
        /// Removes only the first standalone "text", matched case-insensitively, and skips it when
        /// it is part of a word or a dotted path such as "item.text". For example, "text a.b,
        /// MyClass" gives path "a.b" and class "MyClass". When there is no second part, the class
        /// defaults to "BasicHtmlTemplate".
        /// </summary>
        private static (string path, string class_name) ParseParameters(string str)
        {
            Match textMatch = Regex.Match(str, @"(?<![\w.])text(?![\w.])", RegexOptions.IgnoreCase);
            int indexOfText = textMatch.Success ? textMatch.Index : -1;
            if (indexOfText >= 0)
            {
                // Удаляем слово "text" из строки
                str = str.Remove(indexOfText, textMatch.Length);
            }
            string[] splitStr = str.Split(',');
            string path = splitStr[0].Trim();
            string class_name = splitStr.Length > 1 ? splitStr[1].Trim() : "BasicHtmlTemplate";

            return (path, class_name);
        }

        public override bool CanProcess(string tag)
        {
            string tagName = StringEnum.GetStringValue(this.Name);

            if (!tag.StartsWith(tagName))
            {
                return false;
            }

            int start = tag.IndexOf('(');
            int end = tag.LastIndexOf(')');
            if (start == -1 || end == -1 || start >= end)
            {
                return false;
            }
            if (tag.Substring(start + 1, end - start - 1).Trim().Length == 0)
            {
                return false;
            }
            return true;
        }

        #endregion [Methods]
    }
}
