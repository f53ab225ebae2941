using System.IO;
using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.DataProviders
{
    public partial class FileDataProvider
    {
        /// <summary>
        /// The file's content; with <paramref name="isDecodedUrl"/> the URL is taken as a decoded path
        /// (ResourcePath), so '%', '#' and the like in names stay literal.
        /// </summary>
        public Stream LoadFileStream(string fileServerRelativeUrl, bool isDecodedUrl)
        {
            if (!isDecodedUrl)
            {
                return LoadFileStream(fileServerRelativeUrl);
            }

            var file = Web.GetFileByServerRelativePath(ResourcePath.FromDecodedUrl(fileServerRelativeUrl));
            Context.Load(file);
            ClientResult<Stream> fileStream = file.OpenBinaryStream();
            Context.ExecuteQuery();
            return fileStream.Value;
        }
    }
}
