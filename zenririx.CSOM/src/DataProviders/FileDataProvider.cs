/*
 * Writes a text file into a folder and reads a file's bytes back as a stream. EnsureFile only
 * queues the upload inside an exception handling scope. LoadFileStream runs the query itself and
 * returns the loaded stream.
 */
using Microsoft.SharePoint.Client;

using System.IO;

namespace zenririx.CSOM.DataProviders
{
    public partial class FileDataProvider : BaseDataProvider
    {
        public FileDataProvider(ClientContext context) : base(context)
        {
        }

        public Microsoft.SharePoint.Client.File EnsureFile(Folder folder, string fileName, string content)
        {
            // Disposing the value returned by StartScope ends the scope, including when the method
            // returns from inside the block.
            using ((new ExceptionHandlingScope(Context)).StartScope())
            {
                // With Overwrite set, an existing file of the same name is replaced.
                FileCreationInformation newFile = new FileCreationInformation()
                {
                    Url = fileName,
                    Overwrite = true
                };

                using (MemoryStream stream = new MemoryStream())
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(content);
                    // Flushing pushes the buffered text into the stream before ToArray copies it.
                    // ToArray copies the whole buffer whatever Position is.
                    writer.Flush();
                    stream.Position = 0;
                    newFile.Content = stream.ToArray();

                    return folder.Files.Add(newFile);
                }
            }
        }

        public Stream LoadFileStream(string fileServerRelativeUrl)
        {
            Microsoft.SharePoint.Client.File file = null;

            // A URL containing % is passed as a decoded path, so % counts as a literal character,
            // as in a file named 50%.txt.
            if (fileServerRelativeUrl.Contains("%"))
            {
                file = Web.GetFileByServerRelativePath(ResourcePath.FromDecodedUrl(fileServerRelativeUrl));
            }
            else
            {
                file = Web.GetFileByServerRelativeUrl(fileServerRelativeUrl);
            }

            // Both requests go in one ExecuteQuery round trip. The stream's Value is readable only
            // after it, and the caller owns the returned stream.
            Context.Load(file);

            ClientResult<Stream> fileStream = file.OpenBinaryStream();
            Context.ExecuteQuery();

            return fileStream.Value;
        }
    }
}
