namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// Keys of the document generator's values that ExcelHtmlProcessor reads (written from its callers).
    /// </summary>
    public static class DocXConstants
    {
        /// <summary>The key of an HTML value's content among its key/value pairs, as HtmlPlaceholderProvider reads it.</summary>
        public const string TagContentConstant = "content";
    }
}

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    /// <summary>
    /// The Excel generator's member of the document generator's Delimiters.
    /// </summary>
    public partial class Delimiters
    {
        /// <summary>
        /// Put before the tag of a value that carries HTML markers, so the HTML processor (whose
        /// tags start with "html") takes it as inline HTML and then strips it again.
        /// </summary>
        public static string InlineHtmlOpenTag = "htmlinline:";
    }
}
