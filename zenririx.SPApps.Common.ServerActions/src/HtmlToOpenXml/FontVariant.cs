/*
 * Internal font variant values for HTML conversion: normal or small caps.
 */
namespace HtmlToOpenXml
{
    internal enum FontVariant
    {
        Normal,

        SmallCaps,
    }
}
