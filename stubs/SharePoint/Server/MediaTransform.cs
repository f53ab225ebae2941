// Stand-in for SharePoint's Office-to-PDF conversion (the media transform service whose URL RenderListDataAsStream
// hands out with EnableMediaTAUrls; Client/RenderListData.cs names it from the appSetting
// "SharePointStandIn.MediaTransformUrl", pointed at this server's /transform/pdf), as 002's OfficeToPdfConverter calls
// it: GET /transform/pdf?inputFormat=<extension>&file=<the file's absolute URL>. It reads the file from the store and
// answers a PDF (PDFsharp) holding the document's text: the paragraphs of a .docx/.docm/.dotx, the slides' paragraphs
// of a .pptx, the rows of an .xlsx's sheets (cells joined by tabs), one after another in a sans-serif font of the
// system. Layout, pictures and tables are not rendered; other formats are refused (415). A missing file answers 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace SharePointStandIn.Server
{
    public static partial class Program
    {
        /// <summary>Answers the conversion path; false when the request is not for it.</summary>
        static bool TransformHandle(HttpListenerContext context, string method, HttpListenerRequest request)
        {
            if (method != "GET" || !string.Equals(request.Url.AbsolutePath.TrimEnd('/'), "/transform/pdf", StringComparison.OrdinalIgnoreCase)) return false;
            var fileUrl = request.QueryString["file"] ?? "";
            byte[] bytes;
            try
            {
                using (var ctx = new ClientContext(fileUrl))
                {
                    var stream = ctx.Web.GetFileByServerRelativeUrl(Uri.UnescapeDataString(new Uri(fileUrl).AbsolutePath)).OpenBinaryStream();
                    ctx.ExecuteQuery();
                    bytes = ReadAll(stream.Value);
                }
            }
            catch (Exception e) { TransformError(context, 404, $"The file '{fileUrl}' could not be read: {e.Message}"); return true; }

            List<string> paragraphs;
            try { paragraphs = OfficeText(bytes, (request.QueryString["inputFormat"] ?? Path.GetExtension(fileUrl).TrimStart('.')).ToLowerInvariant()); }
            catch (Exception e) when (e is InvalidDataException || e is NotSupportedException || e is System.Xml.XmlException)
            { TransformError(context, 415, $"The file '{fileUrl}' can't be converted here: {e.Message}"); return true; }
            var pdf = TextPdf(paragraphs);
            context.Response.ContentType = "application/pdf";
            context.Response.OutputStream.Write(pdf, 0, pdf.Length);
            return true;
        }

        /// <summary>The text of an Office Open XML document, one entry a paragraph (or a sheet's row).</summary>
        static List<string> OfficeText(byte[] bytes, string format)
        {
            IEnumerable<XElement> Named(XContainer x, string name) => x.Descendants().Where(e => e.Name.LocalName == name);
            string Text(XElement p) => string.Concat(p.Descendants().Select(e => e.Name.LocalName == "t" ? e.Value : e.Name.LocalName == "tab" ? "\t" : e.Name.LocalName == "br" ? "\n" : ""));
            using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
            {
                XDocument Part(string name) { using (var s = zip.GetEntry(name)?.Open()) return s == null ? null : XDocument.Load(s); }
                IEnumerable<XDocument> Parts(string folder, string prefix) => zip.Entries.Where(e => e.FullName.StartsWith(folder + prefix) && e.FullName.EndsWith(".xml") && !e.FullName.Substring(folder.Length).Contains("/"))
                    .OrderBy(e => int.TryParse(new string(e.Name.Where(char.IsDigit).ToArray()), out var n) ? n : 0).Select(e => Part(e.FullName));
                switch (format)
                {
                    case "docx": case "docm": case "dotx":
                        return Named(Part("word/document.xml") ?? throw new InvalidDataException("no word/document.xml"), "p").Select(Text).ToList();
                    case "pptx":
                        return Parts("ppt/slides/", "slide").SelectMany(slide => Named(slide, "p").Select(Text)).ToList();
                    case "xlsx":
                        var strings = Part("xl/sharedStrings.xml");
                        var shared = strings == null ? new List<string>() : Named(strings, "si").Select(Text).ToList();
                        return Parts("xl/worksheets/", "sheet").SelectMany(sheet => Named(sheet, "row").Select(row => string.Join("\t", Named(row, "c").Select(c =>
                            (string)c.Attribute("t") == "s" ? shared[int.Parse(Named(c, "v").First().Value)] : (string)c.Attribute("t") == "inlineStr" ? Text(c)
                            : Named(c, "v").FirstOrDefault()?.Value ?? "")))).ToList();
                    default:
                        throw new NotSupportedException("only .docx, .docm, .dotx, .pptx and .xlsx are converted");
                }
            }
        }

        /// <summary>A PDF of the paragraphs, wrapped to the page; at least one page.</summary>
        static byte[] TextPdf(List<string> paragraphs)
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new SystemFontResolver();
            using (var document = new PdfDocument())
            {
                var font = new XFont("StandIn Sans", 11, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
                const double margin = 56;
                PdfPage page = null;
                XGraphics gfx = null;
                double y = 0, lineHeight = font.GetHeight() * 1.2;
                void Line(string text)
                {
                    if (page == null || y + lineHeight > page.Height.Point - margin)
                    {
                        gfx?.Dispose();
                        page = document.AddPage();
                        gfx = XGraphics.FromPdfPage(page);
                        y = margin;
                    }
                    gfx.DrawString(text, font, XBrushes.Black, new XPoint(margin, y + font.GetHeight()));
                    y += lineHeight;
                }
                foreach (var paragraph in paragraphs.DefaultIfEmpty(""))
                    foreach (var part in paragraph.Replace("\t", "    ").Split('\n'))
                    {
                        var line = "";
                        foreach (var word in part.Split(' '))
                        {
                            var longer = line.Length == 0 ? word : line + " " + word;
                            if (line.Length > 0 && (gfx ?? XGraphics.CreateMeasureContext(new XSize(600, 800), XGraphicsUnit.Point, XPageDirection.Downwards)).MeasureString(longer, font).Width > 595 - 2 * margin)
                            {
                                Line(line);
                                longer = word;
                            }
                            line = longer;
                        }
                        Line(line);
                    }
                gfx?.Dispose();
                var output = new MemoryStream();
                document.Save(output, false);
                return output.ToArray();
            }
        }

        static void TransformError(HttpListenerContext context, int status, string message)
        {
            context.Response.StatusCode = status;
            Json(context, new JObject { ["error"] = new JObject { ["code"] = status, ["message"] = message } });
        }

        /// <summary>Every face of the PDF's font is one TrueType file of the system (DejaVu Sans on Debian).</summary>
        sealed class SystemFontResolver : IFontResolver
        {
            static readonly Lazy<byte[]> File = new Lazy<byte[]>(() =>
            {
                var folders = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" }.Where(Directory.Exists);
                var fonts = folders.SelectMany(f => Directory.GetFiles(f, "*.ttf", SearchOption.AllDirectories)).ToList();
                var file = fonts.FirstOrDefault(f => Path.GetFileName(f) == "DejaVuSans.ttf") ?? fonts.FirstOrDefault(f => Path.GetFileName(f).ToLowerInvariant() == "arial.ttf") ?? fonts.FirstOrDefault()
                    ?? throw new FileNotFoundException("No TrueType font (*.ttf) on this system for the PDF's text.");
                return System.IO.File.ReadAllBytes(file);
            });

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new FontResolverInfo("StandInSans");

            public byte[] GetFont(string faceName) => File.Value;
        }
    }
}
