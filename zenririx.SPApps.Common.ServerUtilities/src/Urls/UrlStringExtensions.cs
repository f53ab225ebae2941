using zenririx.SPApps.Common.ServerAPI.Utilities;

namespace zenririx.SPApps.Common.ServerUtilities.Urls
{
    /// <summary>
    /// UrlsHelper's and UrlUtility's URL checks in the extension form the image placeholder provider calls.
    /// </summary>
    public static class UrlStringExtensions
    {
        public static bool IsServerRelativeUrl(this string url)
        {
            return UrlsHelper.IsServerRelativeUrl(url);
        }

        public static string GetRelativeUrl(this string url)
        {
            return UrlUtility.GetRelativeUrl(url);
        }
    }
}
