using System;

namespace zenririx.SPNotifications.API.LoopVerification
{
    /// <summary>
    /// The list URL helpers the affected model managers call: NormalizeListUrl makes two spellings
    /// of one list URL comparable (surrounding blanks and trailing slashes dropped); GetListDisplayUrl
    /// is that form unescaped, for the messages naming a configuration in a loop.
    /// </summary>
    internal partial class LoopVerificationManager
    {
        public static string NormalizeListUrl(string listUrl)
        {
            return (listUrl ?? string.Empty).Trim().TrimEnd('/');
        }

        public static string GetListDisplayUrl(string listUrl)
        {
            return Uri.UnescapeDataString(NormalizeListUrl(listUrl));
        }
    }
}
