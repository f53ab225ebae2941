using System.IO;
using System.Text;
using zenririx.CSOM.DataProviders;

namespace zenririx.SPApps.Common.ServerExpressions
{
    /// <summary>
    /// Reads a script file through 015's FileDataProvider, as SharePointScriptLoader calls it.
    /// </summary>
    public static class FileDataProviderExtensions
    {
        /// <summary>
        /// The text of the file at the server-relative URL (UTF-8), read in blocks of the given
        /// size.
        /// </summary>
        public static string LoadFileContent(this FileDataProvider provider, string fileServerRelativeUrl, int bufferSize)
        {
            using (var stream = provider.LoadFileStream(fileServerRelativeUrl))
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, bufferSize > 0 ? bufferSize : 1024))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
