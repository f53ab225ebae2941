/*
 * Writes a JSON file into a folder that EnsureFolder creates in the Documents library, then reads
 * it back through a second ClientContext. Using a second context shows the content was stored, not
 * just held by the first context. The test also checks that a missing file name and a path under a
 * file both give null rather than throwing.
 */
using System.IO;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.CSOM.DataProviders;

namespace zenririx.Tests.CSOM
{
    public class FileProviderTests
    {
        [Fact]
        public void FileSavedInAnEnsuredFolderIsReadBackAndAMissingOneIsNull()
        {
            var url = TestSite.Create(TestSite.Tasks);
            string fileUrl;
            using (var ctx = new ClientContext(url))
            {
                var library = ctx.Web.Lists.GetByTitle("Documents");
                var folder = new FolderDataProvider(ctx).EnsureFolder(library, "Reports");
                var file = new FileDataProvider(ctx).EnsureFile(folder, "report.json", "{\"total\":3}");
                // The file's ServerRelativeUrl is loaded explicitly, because the second context
                // finds both the folder and the file from it.
                ctx.Load(file, f => f.ServerRelativeUrl);
                ctx.ExecuteQuery();
                fileUrl = file.ServerRelativeUrl;
            }

            using (var ctx = new ClientContext(url))
            {
                // Cutting at the last '/' gives the folder's url: ".../Reports/report.json"
                // becomes ".../Reports".
                var folder = new FolderDataProvider(ctx).TryGetFolderByServerRelativeUrlAsync(fileUrl.Substring(0, fileUrl.LastIndexOf('/'))).Result;
                using (var reader = new StreamReader(new FileDataProvider(ctx).LoadFileStream(fileUrl)))
                {
                    Assert.Equal("{\"total\":3}", reader.ReadToEnd());
                }
                Assert.Null(new FolderDataProvider(ctx).GetFile(folder, "missing.json"));
                // Appending "/nowhere" to a file's url names a folder that cannot exist, so the
                // lookup has to return null.
                Assert.Null(new FolderDataProvider(ctx).TryGetFolderByServerRelativeUrlAsync(fileUrl + "/nowhere").Result);
            }
        }
    }
}
