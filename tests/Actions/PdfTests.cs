/*
 * Tests the PDF, QR code and image actions against sites whose JSON files are written straight
 * into SiteStore.Folder. PdfServer is an xUnit class fixture: it is created once before the
 * PdfTests run and starts a server process on Port that reads the same store folder. It is
 * disposed afterwards, which kills its processes. Site uploads files in the given order, and the
 * tests refer to them by item Id in that order. Read, Pdf, Png and SizeOf make and inspect file
 * bytes, and Run appends a Probe step that copies the action's published outputs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.StandIn;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;
using zenririx.SPApps.Common.ServerActions.Actions;
using zenririx.SPApps.Common.ServerActions.Actions.ConvertToPDF;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateQRCode;
using zenririx.SPApps.Common.ServerActions.Actions.GetImageData;
using zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertImageToPdf;
using zenririx.SPApps.Common.ServerActions.Actions.InsertToPdf.InsertRichTextToPdf;
using zenririx.SPApps.Common.ServerActions.Actions.MergePdfDocuments;
using zenririx.SPApps.Common.ServerActions.Actions.ResizeImage;
using zenririx.SPApps.Common.ServerActions.ActionsRunner;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.Actions
{
    /// <summary>
    /// The SharePoint stand-in's HTTP server on 127.0.0.1:8098 (its tenant image service answers the resize action),
    /// and an X display (Xvfb :97) when none is set: on Mono the rich text action measures HTML on the screen.
    /// </summary>
    public sealed class PdfServer : IDisposable
    {
        /// <summary>
        /// The resize test builds its site on this port so that its requests reach this process.
        /// </summary>
        public const int Port = 8098;
        private readonly Process server, display;

        /// <summary>
        /// setenv from libc sets DISPLAY in the process's native environment, where native graphics
        /// code reads it.
        /// </summary>
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        public PdfServer()
        {
            // Xvfb starts only when no display is set and the binary exists; otherwise display
            // stays null and Dispose skips it.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) && System.IO.File.Exists("/usr/bin/Xvfb"))
            {
                display = Process.Start(new ProcessStartInfo("Xvfb", ":97 -nolisten tcp") { UseShellExecute = false, RedirectStandardError = true });
                setenv("DISPLAY", ":97", 1);
            }
            // The server executable is found relative to the test output folder.
            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/SharePoint/Server/bin/Debug/net48/SharePointServer.exe"));
            // The server gets the store folder the tests write into, so the site files written by
            // Site become sites it serves.
            server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port {Port} --store \"{SiteStore.Folder}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading and discarding stdout keeps a full output pipe from blocking the server.
            server.OutputDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            // Waits up to about ten seconds (100 tries, 100 ms apart) for the port to accept a
            // connection; if it never does, the constructor returns anyway and later requests
            // fail.
            for (int i = 0; i < 100; i++)
            {
                try { using (var c = new TcpClient()) { c.Connect("127.0.0.1", Port); return; } }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            // Kills only processes still running; display is null when no Xvfb was started.
            if (!server.HasExited) server.Kill();
            if (display != null && !display.HasExited) display.Kill();
        }
    }

    /// <summary>
    /// Part 002's PDF, QR code and image actions, run by FlowRun on item 1 ('A') of TestSite.Tasks, on files of
    /// its Shared Documents library; a probe step after the action takes its outputs.
    /// </summary>
    public class PdfTests : IClassFixture<PdfServer>
    {
        /// <summary>A new test site on the port given, with the files (name, bytes) in Shared Documents; its url.</summary>
        static string Site(int port, params (string Name, byte[] Bytes)[] files)
        {
            // A random name keeps the sites of separate tests apart within the shared store
            // folder.
            var name = "p" + Guid.NewGuid().ToString("N");
            var url = "http://127.0.0.1:" + port + "/sites/" + name;
            // Builds the site JSON from TestSite.Tasks: TrimStart drops leading whitespace,
            // Substring(1) removes the opening brace, and a new brace that also sets Url takes its
            // place.
            System.IO.File.WriteAllText(Path.Combine(SiteStore.Folder, "sites_" + name + ".json"), "{ 'Url': '" + url + "'," + TestSite.Tasks.TrimStart().Substring(1));
            using (var ctx = new ClientContext(url))
            {
                // All uploads are queued on one context and sent in a single ExecuteQuery;
                // Overwrite replaces a file of the same name.
                foreach (var file in files)
                    ctx.Web.GetFolderByServerRelativeUrl(Docs(url)).Files.Add(new FileCreationInformation { Url = file.Name, Content = file.Bytes, Overwrite = true });
                ctx.ExecuteQuery();
            }
            return url;
        }

        static string Docs(string site) => new Uri(site).AbsolutePath + "/Shared Documents";

        static byte[] Read(string site, string name)
        {
            using (var ctx = new ClientContext(site))
            {
                // Files are addressed by name under Shared Documents, including subfolders such as
                // codes/qr-A.png.
                var stream = ctx.Web.GetFileByServerRelativeUrl(Docs(site) + "/" + name).OpenBinaryStream();
                ctx.ExecuteQuery();
                var copy = new MemoryStream();
                // The bytes are copied into memory before the context is disposed.
                stream.Value.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>
        /// A PDF with the given number of empty pages; Save with false leaves the stream open, so
        /// ToArray can still read it.
        /// </summary>
        static byte[] Pdf(int pages)
        {
            using (var document = new PdfDocument())
            using (var stream = new MemoryStream())
            {
                for (int i = 0; i < pages; i++) document.AddPage();
                document.Save(stream, false);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A solid-colour PNG of the given size, so that sizes can be checked after an action has
        /// run.
        /// </summary>
        static byte[] Png(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.OrangeRed);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        static Size SizeOf(byte[] image)
        {
            using (var i = Image.FromStream(new MemoryStream(image))) return i.Size;
        }

        /// <summary>Runs the action on item 1 of the site, then a probe step that takes what the action output.</summary>
        static FlowRun Run(string site, BaseActionData action, out Dictionary<string, object> outputs)
        {
            var probe = new Probe { Title = "Probe", type = "Action", Type = "SET_VARIABLE", Of = action.InternalName };
            var run = FlowRun.Run(site, 1, action, probe);
            // outputs is null when the run fails before the probe executes, which is why callers
            // check Succeeded first.
            outputs = probe.Outputs;
            return run;
        }

        /// <summary>A step that takes the outputs an earlier step published under its internal name.</summary>
        sealed class Probe : BaseActionData
        {
            public string Of;
            public Dictionary<string, object> Outputs;
            public override BaseAction GetExecutor(ExecuteActionsRunnerData runnerData) => new Taker(this, runnerData);

            sealed class Taker : BaseAction
            {
                readonly Probe probe;
                public Taker(Probe probe, ExecuteActionsRunnerData runnerData) : base(probe, runnerData) { this.probe = probe; }
                protected override Task ExecuteActionAsync(ListItem item, List<ExpressionEvaluationResult> results)
                {
                    probe.Outputs = (Dictionary<string, object>)ContextData.ActionsOutput.getValue(probe.Of, null);
                    return Task.CompletedTask;
                }
            }
        }

        /// <summary>
        /// Item Ids 1;2;3 are one.pdf (2 pages), notes.txt and two.pdf (3 pages); the text file is
        /// skipped, so the merged file has 2 + 3 = 5 pages. The target name ' {{Title}} ' evaluates
        /// to ' A ', is trimmed and gets .pdf, giving A.pdf.
        /// </summary>
        [Fact]
        public void MergePdfDocumentsJoinsThePagesOfTheChosenFilesIntoANewFile()
        {
            var site = Site(8089, ("one.pdf", Pdf(2)), ("notes.txt", new byte[] { 65 }), ("two.pdf", Pdf(3)));
            var merge = FlowRun.Data<MergePdfDocumentsActionData>("{'ActionType':'MERGE_PDF_DOCUMENTS','type':'Action','Title':'Merge','InternalName':'Merge'," +
                "'Sources':[{'ListUrl':'" + Docs(site) + "','ListUrlType':'CURRENTSITE','ListItemIds':'1;2;3'}],'TargetListUrl':'" + Docs(site) +
                "','TargetListUrlType':'CURRENTSITE','TargetFolder':'/','NameConflictBehavior':2,'TargetFileName':' {{Title}} '}");
            var run = Run(site, merge, out var outputs);
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal(5, PdfReader.Open(new MemoryStream(Read(site, "A.pdf")), PdfDocumentOpenMode.Import).PageCount);
            Assert.Equal("A.pdf", outputs["LibraryRelativeUrl"]);
            Assert.Contains("notes.txt", run.ToString()); // the text file is skipped with a warning
        }

        /// <summary>
        /// The 40x20 PNG is passed as a data url and drawn at 80x40 near the bottom right. With
        /// TargetPage LAST, only page 2 gains an XObject resource, even though PageNumber is 1.
        /// </summary>
        [Fact]
        public void InsertImageToPdfDrawsTheImageOnTheLastPageOnly()
        {
            var site = Site(8089, ("form.pdf", Pdf(2)));
            var insert = FlowRun.Data<InsertImageToPdfActionData>("{'ActionType':'INSERT_IMAGE_TO_PDF','type':'Action','Title':'Stamp'," +
                "'ListUrl':'" + Docs(site) + "','ListUrlType':'CURRENTSITE','ListItemId':'1','TargetListUrl':'" + Docs(site) + "','TargetListUrlType':'CURRENTSITE'," +
                "'TargetListItemId':'1','ImageSource':'BASE64','Base64':'data:image/png;base64," + Convert.ToBase64String(Png(40, 20)) + "','Width':'80','Height':'40'," +
                "'TargetPage':'LAST','PageNumber':'1','HorizontalAlign':'RIGHT','VerticalAlign':'BOTTOM','HorizontalOffset':'10','VerticalOffset':'10'}");
            var run = FlowRun.Run(site, 1, insert);
            Assert.True(run.Succeeded, run.ToString());
            // The target is the same list item, so the result replaces form.pdf and keeps its page
            // count.
            var pdf = PdfReader.Open(new MemoryStream(Read(site, "form.pdf")), PdfDocumentOpenMode.Import);
            Assert.Equal(2, pdf.PageCount);
            Assert.Null(pdf.Pages[0].Resources.Elements.GetDictionary("/XObject"));
            Assert.Single(pdf.Pages[1].Resources.Elements.GetDictionary("/XObject").Elements);
        }

        /// <summary>
        /// The HTML is evaluated with {{Title}}, rendered, and placed on the first page only, where
        /// it appears as one XObject.
        /// </summary>
        [Fact]
        public void InsertRichTextToPdfDrawsTheRenderedTextOnTheFirstPage()
        {
            var site = Site(8089, ("form.pdf", Pdf(2)));
            var insert = FlowRun.Data<InsertRichTextToPdfActionData>("{'ActionType':'INSERT_RICHTEXT_TO_PDF','type':'Action','Title':'Note','ListUrl':'" + Docs(site) +
                "','ListUrlType':'CURRENTSITE','ListItemId':'1','Text':'<p><b>Approved</b> by {{Title}}</p>','TargetPage':'FIRST','PageNumber':'1'," +
                "'HorizontalAlign':'LEFT','VerticalAlign':'TOP','HorizontalOffset':'20','VerticalOffset':'20'}");
            var run = FlowRun.Run(site, 1, insert);
            Assert.True(run.Succeeded, run.ToString());
            var pdf = PdfReader.Open(new MemoryStream(Read(site, "form.pdf")), PdfDocumentOpenMode.Import);
            Assert.Single(pdf.Pages[0].Resources.Elements.GetDictionary("/XObject").Elements);
            Assert.Null(pdf.Pages[1].Resources.Elements.GetDictionary("/XObject"));
        }

        /// <summary>
        /// FileName 'qr-{{Title}}.' ends in a dot, yet the file is stored as qr-A.png in the codes
        /// folder; LibraryRelativeUrl is relative to the library.
        /// </summary>
        [Fact]
        public void GenerateQRCodeSavesAPngOfTheEvaluatedText()
        {
            var site = Site(8089);
            var qr = FlowRun.Data<GenerateQRCodeActionData>("{'ActionType':'GENERATE_QR_CODE','type':'Action','Title':'QR','InternalName':'QR'," +
                "'ListUrl':'" + Docs(site) + "','ListUrlType':'CURRENTSITE','QRCode':'Task {{Title}}','PixelsPerModule':'4','TargetType':'SAVE_TO_LIBRARY'," +
                "'TargetFolder':'codes','FileName':'qr-{{Title}}.','NameConflictBehavior':2}");
            var run = Run(site, qr, out var outputs);
            Assert.True(run.Succeeded, run.ToString());
            // The expected side is (21 + 2 × 4) × 4 = 116 pixels.
            Assert.Equal("codes/qr-A.png", outputs["LibraryRelativeUrl"]);
            // version 1 (21 modules) and a quiet zone of 4 modules each side, 4 pixels a module
            Assert.Equal(new Size(116, 116), SizeOf(Read(site, "codes/qr-A.png")));
        }

        /// <summary>
        /// A PixelsPerModule of 12 lies outside 1 to 9, so the run fails before any code is made;
        /// no probe is needed.
        /// </summary>
        [Fact]
        public void GenerateQRCodeRefusesMoreThanNinePixelsPerModule()
        {
            var site = Site(8089);
            var qr = FlowRun.Data<GenerateQRCodeActionData>("{'ActionType':'GENERATE_QR_CODE','type':'Action','Title':'QR','ListUrl':'" + Docs(site) +
                "','ListUrlType':'CURRENTSITE','QRCode':'x','PixelsPerModule':'12','TargetType':'STORE_BASE64'}");
            var run = FlowRun.Run(site, 1, qr);
            Assert.False(run.Succeeded);
            Assert.Contains("between 1 and 9", run.ToString());
        }

        /// <summary>
        /// The generated PNG holds no location data, so Latitude prints as nothing, leaving '40x30
        /// ' with a trailing space.
        /// </summary>
        [Fact]
        public void GetImageDataGivesTheSizeOfTheImage()
        {
            var site = Site(8089, ("photo.png", Png(40, 30)));
            var data = FlowRun.Data<GetImageDataActionData>("{'ActionType':'IMAGE_DATA_GET','type':'Action','Title':'Img','InternalName':'Img'," +
                "'ListUrl':'" + Docs(site) + "','ListUrlType':'CURRENTSITE','ItemId':'1'}");
            var run = Run(site, data, out var outputs);
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal("40x30 ", outputs["Width"] + "x" + outputs["Height"] + " " + outputs["Latitude"]);
        }

        /// <summary>
        /// Width 50% of 200 gives 100, and Height 30 is taken as pixels, so the stored image is
        /// 100x30. The site uses PdfServer.Port because the resize is answered by that server's
        /// image service, and photo.png is replaced in place.
        /// </summary>
        [Fact]
        public void ResizeImageReplacesTheImageWithTheServicesSmallerCopy()
        {
            var site = Site(PdfServer.Port, ("photo.png", Png(200, 100)));
            var resize = FlowRun.Data<ResizeImageActionData>("{'ActionType':'IMAGE_RESIZE','type':'Action','Title':'Resize','InternalName':'Resize'," +
                "'ListUrl':'" + Docs(site) + "','ListUrlType':'CURRENTSITE','ItemId':'1','MoveImageToRecycleBin':'false','Width':'50%','Height':'30','MakeGray':'false'}");
            var run = Run(site, resize, out var outputs);
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal("photo.png", outputs["RelativeItemUrl"]);
            Assert.Equal(new Size(100, 30), SizeOf(Read(site, "photo.png")));
        }

        /// <summary>
        /// Report.docx, a minimal Word document with one paragraph, is item 1; Old.doc is item 2,
        /// whose bytes the converter answers with status 415.
        /// </summary>
        [Fact]
        public void ConvertToPdfSavesThePdfOfTheDocumentsTextAndRefusesAFormatTheConverterDoesNotTake()
        {
            var docx = new MemoryStream();
            using (var word = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Create(docx, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                word.AddMainDocumentPart().Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new DocumentFormat.OpenXml.Wordprocessing.Body(
                    new DocumentFormat.OpenXml.Wordprocessing.Paragraph(new DocumentFormat.OpenXml.Wordprocessing.Run(new DocumentFormat.OpenXml.Wordprocessing.Text("Quarterly report")))));
            var site = Site(8089, ("Report.docx", docx.ToArray()), ("Old.doc", new byte[] { 208, 207, 17, 224 }));
            // Builds the step for a given item Id; the name '{{Title}} report' becomes 'A
            // report.pdf' in the pdf folder.
            BaseActionData Convert(int item) => FlowRun.Data<ConvertToPDFActionData>("{'ActionType':'COVERT_TO_PDF','type':'Action','Title':'Convert','ListUrl':'" + Docs(site) +
                "','ListUrlType':'CURRENTSITE','ListItemId':'" + item + "','TargetType':'SAVE_TO_LIBRARY','TargetListUrl':'" + Docs(site) +
                "','TargetListUrlType':'CURRENTSITE','TargetFolder':'pdf','NameConflictBehavior':2,'TargetFileName':'{{Title}} report'}");
            var run = FlowRun.Run(site, 1, Convert(1));
            Assert.True(run.Succeeded, run.ToString());
            var pdf = PdfReader.Open(new MemoryStream(Read(site, "pdf/A report.pdf")), PdfDocumentOpenMode.Import);
            // Contents element 0 is the page's first content stream, and UnfilteredValue is its
            // decoded bytes, so the text operator can be searched as ASCII.
            Assert.Contains("(Quarterly report) Tj", System.Text.Encoding.ASCII.GetString(pdf.Pages[0].Contents.Elements.GetDictionary(0).Stream.UnfilteredValue));
            var refused = FlowRun.Run(site, 1, Convert(2));
            Assert.False(refused.Succeeded);
            // The refused format fails the run, and the converter's status code is carried into
            // the log.
            Assert.Contains("Conversion api returned invalid status code 415", refused.ToString());
        }
    }
}
