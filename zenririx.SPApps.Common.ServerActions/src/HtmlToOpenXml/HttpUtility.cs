// Stand-in for the HtmlToOpenXml library (not served by NuGet here), beside its enums the first commit carries
// in this folder: only the members 002 calls, written from those callers.
namespace HtmlToOpenXml
{
    /// <summary>
    /// HTML entity decoding as the HTML processor calls it (the converter's own helper).
    /// </summary>
    public static class HttpUtility
    {
        public static string HtmlDecode(string text)
        {
            return text == null ? null : System.Net.WebUtility.HtmlDecode(text);
        }
    }
}
