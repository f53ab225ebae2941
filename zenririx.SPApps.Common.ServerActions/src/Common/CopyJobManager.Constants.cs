using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Common
{
    /// <summary>
    /// The constants the two halves of CopyJobManager send their copy-job requests with (the half that
    /// held them is not in the first commit).
    /// </summary>
    public partial class CopyJobManager
    {
        /// <summary>Request property holding the per-request timeout (as in Resources).</summary>
        private const string msc_timeout = Resources.HttpRequestMessageProperty_RequestTimeoutFieldName;

        /// <summary>A SharePoint REST header that asks the server to authenticate the call rather than redirect it.</summary>
        private const string __RequestVerificationHeader = "X-RequestForceAuthentication";
        private const string __RequestVerificationValue = "true";

        /// <summary>The request header whose value also becomes the body's content type (a bare media type).</summary>
        private const string HeaderContentType = "Accept";
        private const string ContentApplicationJson = "application/json";
        private const string ContentApplicationJsonODataVerbose_Delimiter = ";";

        private const string ResponseContentErrorMessage = "The copy job service returned no usable response";
        private const string ResponseErrorMessage = "Copy job service response error";
    }

    /// <summary>
    /// Paths, relative to the web, of the copy-job services CopyJobManager (its second half) posts to:
    /// SharePoint's site copy jobs (<c>SP.Site.CreateCopyJobs</c> / <c>GetCopyJobProgress</c>).
    /// </summary>
    public static class ServicesConfiguration
    {
        public const string GATEWAY_IPSERVICES_CREATEJOBS = "_api/site/CreateCopyJobs";
        public const string GATEWAY_IPWORKERSERVICES_CHECKJOBSTATE = "_api/site/GetCopyJobProgress";
    }
}
