// Stand-in for the HtmlToOpenXml library (not served by NuGet here), beside its enums the first commit carries
// in this folder: only the members 002 calls, written from those callers.
using System.IO;
using System.Net;

namespace HtmlToOpenXml.IO
{
    /// <summary>
    /// What an <see cref="IWebRequest"/> fetched: the content of the resource and the status the server answered with.
    /// </summary>
    public class Resource
    {
        public Stream Content { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
