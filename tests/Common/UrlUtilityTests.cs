using Xunit;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPApps.Common.ServerUtilities.Urls;

namespace zenririx.Tests.Common
{
    /// <summary>
    /// The URL rules the actions rest on when they build file and web addresses.
    /// </summary>
    public class UrlUtilityTests
    {
        [Fact]
        public void UrlsAreJoinedAndResolvedAgainstTheWeb()
        {
            const string web = "https://127.0.0.1/sites/a";

            Assert.Equal("/Docs/x.docx", UrlUtility.CombineUrl("/", UrlUtility.CombineUrl("Docs/", "/x.docx")));
            Assert.Equal("https://127.0.0.1/sites/a/Docs/x.docx", UrlUtility.EnsureMakeAbsoluteUrl("/sites/a/Docs/x.docx", web));
            Assert.Equal("https://127.0.0.1/sites/a/Docs", UrlUtility.EnsureMakeAbsoluteUrl("Docs", web));
            Assert.Equal("/sites/a", UrlUtility.GetRelativeUrl(web + "/"));
            Assert.Equal("/sites/a", UrlsHelper.GetWebUrlFromListUrl(web + "/Lists/Tasks"));
            Assert.Equal("/sites/a", UrlsHelper.GetWebUrlFromListUrl("/sites/a/Shared Documents"));
            Assert.Equal("/sites/a/Lists/b", UrlsHelper.NormalizeRelativeUrl("//sites/a//Lists/b/"));
        }
    }
}
