namespace zenririx.PartnerPortal.Shared.ServerUtilities
{
    public class XmlUtility
    {
        public static string XmlEncode(string str)
        {
            // The ampersand is replaced first so that the entities added by the later replacements
            // are not escaped a second time.
            return str.Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        public static string XmlDecode(string str)
        {
            // The ampersand is restored last, so "&amp;lt;" decodes to "&lt;" rather than "<".
            // This is the exact inverse of XmlEncode, including for input that already holds entities.
            return str.Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Replace("&quot;", "\"")
                .Replace("&apos;", "'")
                .Replace("&amp;", "&");
        }

        /*
            The CAML filter is very special.
            If we want to change a value controller by &, we must use the &amp;
            But between the = and the query, the ApiManager use a WebRequest where we can use the & character and keep all the query.
            If we use the &amp; between, the WebRequest encode the & in %26 and our request doesn't work.

            To resume : Do not use the & character between a field = value except if you want to split it. Use XmlEncode / XmlDecode instead.
            It's work in every other cases
          */

        public static string CAMLFilterDecode(string str)
        {
            // Same replacements as XmlDecode, kept under its own name for CAML filter values as
            // the note above describes.
            return str.Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Replace("&quot;", "\"")
                .Replace("&apos;", "'")
                .Replace("&amp;", "&");
        }
    }
}
