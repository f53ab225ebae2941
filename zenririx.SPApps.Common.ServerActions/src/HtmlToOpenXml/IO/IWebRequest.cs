using System;
using System.Threading;
using System.Threading.Tasks;

namespace HtmlToOpenXml.IO
{
    /// <summary>
    /// Provides the HTML converter with a mechanism for using and implementing a transporter to 
    /// access Internet data.
    /// </summary>
    public interface IWebRequest : IDisposable
    {
        /// <summary>
        /// Returns the image content and information about image data carried from its URI asynchronously.
        /// </summary>
        /// <param name="requestUri">The URI of the Internet resource.</param>
        /// <param name="cancellationToken">A cancellation token to abort the task while it is being executed.</param>
        /// <returns>A resource task to obtain the result.</returns>
        Task<Resource> FetchAsync(Uri requestUri, CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether the specified scheme is allow to be use for fetching.
        /// </summary>
        /// <param name="protocol">The URI scheme. If <c>null</c>, then allow all scheme.</param>
        /// <returns><c>true</c> if the specified scheme is supported; otherwise <c>false</c>.</returns>
        bool SupportsProtocol(string protocol);
    }
}
