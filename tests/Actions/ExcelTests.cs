/*
 * Tests of the Excel generation step. Each test builds a template workbook in memory with
 * ClosedXML. Generate uploads it to a new site's Shared Documents and runs the step on Tasks item
 * 1 through FlowRun. The test then downloads Reports/Report A.xlsx and reads it back. The first
 * test checks placeholders and if blocks, the second checks pictures and HTML text through both
 * the Open XML SDK and ClosedXML, and the third checks that a template which is not .xlsx is
 * refused.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel;

namespace zenririx.Tests.Actions
{
    /// <summary>The Excel generation action (zenririxExcelGenerator_Action) of part 002.</summary>
    public class ExcelTests
    {
        /// <summary>Uploads the template to Shared Documents of a new site and runs the step on item 1 of Tasks.</summary>
        static FlowRun Generate(string site, string templateName, byte[] template)
        {
            // Server-relative path of the site's document library: AbsolutePath drops scheme and
            // host from the site url, and both the template path and the target library url of the
            // step are built on it.
            var docs = new System.Uri(site).AbsolutePath + "/Shared Documents";
            using (var ctx = new ClientContext(site))
            {
                // Files.Add only queues the upload; ExecuteQuery sends it, so the template exists
                // before the run reads it.
                ctx.Web.GetFolderByServerRelativeUrl(docs).Files.Add(new FileCreationInformation { Url = templateName, Content = template });
                ctx.ExecuteQuery();
            }
            // The JSON uses single quotes that FlowRun.Data turns into double quotes, so no value
            // here may hold an apostrophe. FileName 'Report {{Title}}' with item 1's title A gives
            // Report A.xlsx in the Reports subfolder, the path the tests download.
            return FlowRun.Run(site, 1, FlowRun.Data<GenerateExcelActionData>("{'ActionType':'zenririxExcelGenerator_Action','type':'Action','Title':'Excel','InternalName':'xl'," +
                "'Template':{'TemplateUrlType':'STATIC','TemplateRelativePath':'" + docs + "/" + templateName + "'}," +
                "'Data':{'DataSourceType':'SINGLE_ITEM','ItemID':'1','ListName':'Tasks','ListUrl':'" + FlowRun.TasksUrl(site) + "','Query':'','View':''}," +
                "'Target':{'TargetType':'LIBRARY','TargetLibraryName':'Documents','TargetLibraryUrl':'" + docs + "','Subfolder':'Reports','FileName':'Report {{Title}}','ShouldOverwrite':true}}"));
        }

        [Fact]
        public void GenerateExcelFillsTheTemplateWithTheItemsValuesAndSavesItToTheLibrary()
        {
            var site = FlowRun.NewSite();
            using (var template = new XLWorkbook())
            using (var bytes = new MemoryStream())
            {
                var sheet = template.AddWorksheet("Task");
                sheet.Cell("A1").Value = "Title";
                sheet.Cell("B1").Value = "{{Title}}";
                sheet.Cell("A2").Value = "Status: {{Status}}!";
                // if blocks on the item's score: within one cell, and over rows
                sheet.Cell("A3").Value = "[{{if {{Score}} > 8}}top{{end if}}]";
                sheet.Cell("A4").Value = "{{if {{Score}} > 3}}";
                sheet.Cell("A5").Value = "high";
                sheet.Cell("A6").Value = "{{end if}}";
                // The whole workbook is written to the stream, so ToArray hands Generate the
                // complete .xlsx bytes.
                template.SaveAs(bytes);
                var run = Generate(site, "template.xlsx", bytes.ToArray());
                // Passing run.ToString() as the message shows every step's log and the telemetry
                // when the run fails.
                Assert.True(run.Succeeded, run.ToString());
            }
            using (var ctx = new ClientContext(site))
            {
                // OpenBinaryStream only fills stream.Value once ExecuteQuery has run.
                var stream = ctx.Web.GetFileByServerRelativeUrl(new System.Uri(site).AbsolutePath + "/Shared Documents/Reports/Report A.xlsx").OpenBinaryStream();
                ctx.ExecuteQuery();
                using (var result = new XLWorkbook(stream.Value))
                {
                    var sheet = result.Worksheet("Task");
                    Assert.Equal("A", sheet.Cell("B1").GetString());
                    Assert.Equal("Status: Open!", sheet.Cell("A2").GetString());
                    // Only the brackets remain, so the in-cell if dropped its text. Together with
                    // A5 being kept, the asserts expect the item's Score to be above 3 and at most
                    // 8.
                    Assert.Equal("[]", sheet.Cell("A3").GetString());
                    // The rows between the if markers stay when the condition holds.
                    Assert.Equal("high", sheet.Cell("A5").GetString());
                }
            }
        }

        [Fact]
        public void GenerateExcelPutsAnImageInItsCellAndHtmlAsFormattedText()
        {
            var site = FlowRun.NewSite();
            var docs = new System.Uri(site).AbsolutePath + "/Shared Documents";
            // a red 4x3 PNG
            var png = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAAEElEQVR4nGP4z8AARww4OQD1MQv1NXv7ggAAAABJRU5ErkJggg==");
            using (var ctx = new ClientContext(site))
            {
                ctx.Web.GetFolderByServerRelativeUrl(docs).Files.Add(new FileCreationInformation { Url = "logo.png", Content = png });
                ctx.ExecuteQuery();
            }
            using (var template = new XLWorkbook())
            using (var bytes = new MemoryStream())
            {
                var sheet = template.AddWorksheet("Task");
                sheet.Cell("A1").Value = "{{image('" + docs + "/logo.png', 40)}}";
                sheet.Cell("A2").Value = "{{html(<b>{{Title}}</b> is {{Status}})}}";
                sheet.Cell("A3").Value = "{{html(<span style='font-size:2em'>{{Title}}</span> is <span style='font-size:20px'><span style='font-size:50%'>{{Status}}</span></span>)}}";
                template.SaveAs(bytes);
                var run = Generate(site, "template.xlsx", bytes.ToArray());
                Assert.True(run.Succeeded, run.ToString());
            }
            using (var ctx = new ClientContext(site))
            {
                var stream = ctx.Web.GetFileByServerRelativeUrl(docs + "/Reports/Report A.xlsx").OpenBinaryStream();
                ctx.ExecuteQuery();
                // The download is copied into memory once, so the Open XML and ClosedXML readers
                // can each open their own stream over the same bytes.
                var result = new MemoryStream();
                stream.Value.CopyTo(result);
                using (var doc = SpreadsheetDocument.Open(new MemoryStream(result.ToArray()), false))
                {
                    // the cell points at the rich value whose relationship holds the picture
                    Assert.Equal(1u, doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>().Single(c => c.CellReference == "A1").ValueMetaIndex.Value);
                    // The picture part sits one level below the workbook's parts, so the search
                    // goes through each part's children. Single fails unless exactly one PNG is
                    // found there.
                    var image = doc.WorkbookPart.Parts.SelectMany(p => p.OpenXmlPart.Parts).Single(p => p.OpenXmlPart.ContentType == "image/png").OpenXmlPart.GetStream();
                    var imageBytes = new MemoryStream();
                    image.CopyTo(imageBytes);
                    // The stored picture must match the uploaded file byte for byte.
                    Assert.Equal(png, imageBytes.ToArray());
                }
                using (var workbook = new XLWorkbook(new MemoryStream(result.ToArray())))
                {
                    var html = workbook.Worksheet("Task").Cell("A2");
                    Assert.Equal("A is Open", html.GetString());
                    // Only the run from the b element is bold, and it holds the title.
                    Assert.Equal(new[] { "A" }, html.GetRichText().Where(t => t.Bold).Select(t => t.Text).ToArray());
                    // em and % scale the inherited size: twice the default 11 pt, and half of 15 pt (20px)
                    var sized = workbook.Worksheet("Task").Cell("A3").GetRichText();
                    Assert.Equal(new[] { 22d, 7.5 }, new[] { sized.Single(t => t.Text == "A").FontSize, sized.Single(t => t.Text == "Open").FontSize });
                }
            }
        }

        [Fact]
        public void GenerateExcelRefusesATemplateThatIsNoXlsxWorkbook()
        {
            // A .csv name with text content makes the step refuse the template; the refusal text
            // is looked for in the telemetry, not in the step logs.
            var run = Generate(FlowRun.NewSite(), "template.csv", System.Text.Encoding.UTF8.GetBytes("{{Title}}"));
            Assert.False(run.Succeeded);
            Assert.Contains("Supported flies types are .xlsx", run.Telemetry);
        }
    }
}
