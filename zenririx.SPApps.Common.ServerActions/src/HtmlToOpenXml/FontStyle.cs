/*
 * Internal font style values for HTML conversion: normal or italic.
 */
namespace HtmlToOpenXml
{
    internal enum FontStyle
    {
        Normal,

        Italic,
    }
}
