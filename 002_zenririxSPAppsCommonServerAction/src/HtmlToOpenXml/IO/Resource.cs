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
