using System;
using System.IO;
using System.Threading.Tasks;

namespace zenririx.SPApps.Common.ServerAPI.HttpTrigger
{
    /// <summary>
    /// Where the files sent with a web-trigger request are kept (007's HttpTriggerLocalFileProvider keeps
    /// them under a local folder): the path of a file, its content, its upload and deletion.
    /// </summary>
    public interface IHttpTriggerFileProvider
    {
        string GetFilePath(string fileName, Guid solutionId, Guid referenceId, Guid containerId);

        void DeleteFile(string fileUrl);

        MemoryStream DownloadFileStream(string fileUrl);

        Task<string> UploadFileFromStreamAsync(Stream dataStream, string fileUrl, string contentType);

        string GetMimeType(string fileUrl);
    }
}
