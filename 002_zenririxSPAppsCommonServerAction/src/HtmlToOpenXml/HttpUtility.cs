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
