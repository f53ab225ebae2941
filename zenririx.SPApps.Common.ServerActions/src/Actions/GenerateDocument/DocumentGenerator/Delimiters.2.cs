namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    /// <summary>
    /// Holds Delimiter for Document Generation
    /// </summary>
    public class Delimiters
    {

        /// <summary>
        /// Delimiter start
        /// </summary>
        public static string StartDelimiter = @"{";
        /// <summary>
        /// Delimiter End
        /// </summary>
        public static string EndDelimiter = @"}";
        /// <summary>
        /// New Line Delimiter 
        /// </summary>
        public static string DelimiterNewLine = @"̌\n";
        /// <summary>
        /// Used in <see cref="BasicManipulator"/> when a placeholder value contains html.
        /// </summary>
        public static string HtmlMarkerStart = "<<";
        /// <summary>
        /// Used in <see cref="BasicManipulator"/> when a placeholder value contains html.
        /// </summary>
        public static string HtmlMarkerEnd = ">>";
        /// <summary>
        /// Delimiter for Tag Start
        /// </summary>
        public static string TagStartDelimiter = @"$";
        /// <summary>
        /// Delimiter for tag End
        /// </summary>
        public static string TagEndDelimiter = @"(end)";



        /// <summary>
        /// Returns a regex based on <paramref name="tagName"/> to capture all shortcuts of a tag.
        /// </summary>
        /// <param name="tagName">Name of the controlStatement</param>
        /// <returns></returns>
        public static string GetTagPattern(string tagName)
        {
            // The text is built as a regex. With TagStartDelimiter "$" and tagName "if", it
            // matches "{$" followed by the delimiter, then any text, "if", any text and the first
            // "}". The lazy groups stop each match at the nearest closing brace.
            return @"\{\$" + TagStartDelimiter + @"(.*?)" + tagName + @"(.*?)\}";
        }




        /// <summary>
        /// Returns a regex based on <paramref name="tagName"/> to capture all shortcuts of a tag end.
        /// </summary>
        /// <param name="tagName">Name of the controlStatement</param>
        /// <returns></returns>
        public static string GetEndTagPattern(string tagName)
        {
            // TagEndDelimiter is inserted unescaped, so "(end)" acts as a regex group matching the
            // literal "end". For tagName "if", this matches "{$endif}" and "{$endif...}" up to the
            // first "}".
            return @"\{\$" + TagEndDelimiter + tagName + @"(.*?)\}";
        }
    }
}
