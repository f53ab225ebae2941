/*
 * Holds shared template delimiter strings and builds patterns for tags written between double
 * braces.
 */
using System.Text.RegularExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    public partial class Delimiters
    {
        public static string StartDelimiter = "{{";
        public static string EndDelimiter = "}}";
        public static string DelimiterNewLine = "_n_";
        public static string HtmlMarkerStart = "__MHTMLPART";
        public static string HtmlMarkerEnd = "[[/HTML]]";
        public static string TagStartDelimiter = "#";
        public static string TagEndDelimiter = "\\";

        public static string GetTagPattern(string tagName)
        {
            // Matches {{name}}, {{#name}} or {{name args}}. Group 1 holds the optional hash, group
            // 2 the name plus arguments, and group 3 the arguments with their leading space.
            return Regex.Escape(StartDelimiter) + "(" + Regex.Escape(TagStartDelimiter) + ")?(" + Regex.Escape(tagName) + "( .+?)?)" + Regex.Escape(EndDelimiter);
        }

        public static string GetEndTagPattern(string tagName)
        {
            // Returns literal text rather than a pattern, e.g. {{\if}} for tag "if".
            return StartDelimiter + TagEndDelimiter + tagName + EndDelimiter;
        }
    }
}
