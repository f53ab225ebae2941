/*
 * Checks that the document generator fills a Word template with a list item's values. Each test
 * builds a .docx in memory with the Open XML SDK and uploads it through CSOM to the Shared
 * Documents library of a fresh site. It then runs the action through FlowRun on item 1 of Tasks
 * and downloads the report, which the action writes to the Reports subfolder of that library.
 * Finally it compares the report's paragraph texts, runs or breaks with the expected result.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.SharePoint.Client;
using Xunit;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument;
using zenririx.Tests.CSOM;

namespace zenririx.Tests.Actions
{
    /// <summary>Document generation (zenririxDocumentGenerator_Action): a .docx template of a library filled with an item's values.</summary>
    public class DocxTests
    {
        /// <summary>A .docx whose paragraphs hold the given texts, each paragraph's texts as its runs.</summary>
        static byte[] Template(params string[][] paragraphs)
        {
            // ToArray is called only after the using block, because the package parts are written
            // into the stream when the WordprocessingDocument is disposed.
            var stream = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                // Each inner array becomes one paragraph and each string becomes one run. Preserve
                // keeps leading and trailing spaces such as in "Lines of {{Title}}: ". So {
                // "Score: {{Sc", "ore}}" } gives one paragraph whose placeholder is split over two
                // runs.
                doc.AddMainDocumentPart().Document = new Document(new Body(paragraphs.Select(p =>
                    new Paragraph(p.Select(t => new Run(new Text(t) { Space = SpaceProcessingModeValues.Preserve }))))));
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Returns two server-relative urls: [0] is the library folder and [1] is the uploaded
        /// file. For a site at /sites/x this gives "/sites/x/Shared Documents" and "/sites/x/Shared
        /// Documents/Tpl.docx". The tests pass [1] as the template and [0] as the target library.
        /// </summary>
        static string[] Upload(string site, string name, byte[] content)
        {
            var docs = new System.Uri(site).AbsolutePath + "/Shared Documents";
            using (var ctx = new ClientContext(site))
            {
                // Files.Add is only queued on the context; ExecuteQuery sends it.
                ctx.Web.GetFolderByServerRelativeUrl(docs).Files.Add(new FileCreationInformation { Url = name, Content = content });
                ctx.ExecuteQuery();
            }
            return new[] { docs, docs + "/" + name };
        }

        /// <summary>The paragraphs' texts of the .docx at the server-relative url.</summary>
        static string[] Paragraphs(string site, string url) => Body(site, url).Elements<Paragraph>().Select(p => p.InnerText).ToArray();

        /// <summary>
        /// The stream from OpenBinaryStream has no value until ExecuteQuery runs. Its bytes are
        /// copied into a MemoryStream so the package is opened from memory, read-only.
        /// </summary>
        static Body Body(string site, string url)
        {
            using (var ctx = new ClientContext(site))
            {
                var file = ctx.Web.GetFileByServerRelativeUrl(url).OpenBinaryStream();
                ctx.ExecuteQuery();
                var copy = new MemoryStream();
                file.Value.CopyTo(copy);
                using (var doc = WordprocessingDocument.Open(copy, false))
                    return doc.MainDocumentPart.Document.Body;
            }
        }

        /// <summary>
        /// Builds the step's JSON with single quotes. The caller's source fragment is spliced into
        /// Data, and the target is the Reports subfolder with the file name "Report {{Title}}". An
        /// item titled A therefore yields "Report A.docx". Overwriting is off, which works because
        /// every test uses a new site.
        /// </summary>
        static GenerateDocumentActionData Action(string site, string template, string docs, string source)
        {
            // The template and docs arguments are concatenated unescaped, so they must not contain
            // a single quote.
            return FlowRun.Data<GenerateDocumentActionData>("{'ActionType':'zenririxDocumentGenerator_Action','type':'Action','Title':'Doc'," +
                "'Template':{'TemplateUrlType':'STATIC','TemplateRelativePath':'" + template + "'}," +
                "'Data':{" + source + ",'ListName':'Tasks','ListUrl':'" + FlowRun.TasksUrl(site) + "'}," +
                "'Target':{'TargetType':'STATIC','TargetLibraryName':'Documents','TargetLibraryUrl':'" + docs + "'," +
                "'Subfolder':'Reports','FileName':'Report {{Title}}','ShouldOverwrite':false}}");
        }

        [Fact]
        public void GenerateDocumentFillsTheTemplateWithTheItemsValues()
        {
            // With the item's Score of 5, "5 > 3" keeps "high", while "5 > 8" drops "top". That
            // leaves an empty paragraph rather than removing it, which is why the expected array
            // ends with "".
            var site = FlowRun.NewSite();
            // a placeholder split over runs (as Word saves it) and an if block on the item's score
            var tpl = Upload(site, "Tpl.docx", Template(new[] { "Task {{Title}} is {{Status}}" }, new[] { "Score: {{Sc", "ore}}" },
                new[] { "{{if {{Score}} > 3}}", "high", "{{end if}}" }, new[] { "{{if {{Score}} > 8}}", "top", "{{end if}}" }));
            var run = FlowRun.Run(site, 1, Action(site, tpl[1], tpl[0], "'DataSourceType':'SINGLE_ITEM','ItemID':'1','Query':'','View':''"));
            // The run's text is passed as the failure message, so a failing step shows its log.
            Assert.True(run.Succeeded, run.ToString());
            // The report's path follows from the target: library, then Reports, then "Report "
            // plus the Title A.
            Assert.Equal(new[] { "Task A is Open", "Score: 5", "high", "" }, Paragraphs(site, tpl[0] + "/Reports/Report A.docx"));
        }

        [Fact]
        public void GenerateDocumentFillsLookupColumns()
        {
            var site = FlowRun.NewSite();
            // {{City}} and {{City_Value}} both give the lookup's text, while {{City_Key}} gives
            // its id. The expected line is therefore "City 1: Oslo".
            var tpl = Upload(site, "Tpl.docx", Template(new[] { "Task {{Title}} in {{City}}" }, new[] { "City {{City_Key}}: {{City_Value}}" }));
            var run = FlowRun.Run(site, 1, Action(site, tpl[1], tpl[0], "'DataSourceType':'SINGLE_ITEM','ItemID':'1','Query':'','View':''"));
            Assert.True(run.Succeeded, run.ToString());
            Assert.Equal(new[] { "Task A in Oslo", "City 1: Oslo" }, Paragraphs(site, tpl[0] + "/Reports/Report A.docx"));
        }

        [Fact]
        public void GenerateDocumentKeepsTheTextBeforeATabInItsPlace()
        {
            var site = FlowRun.NewSite();
            var template = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(template, WordprocessingDocumentType.Document))
                doc.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("Task:"), new TabChar(), new Text("{{Title}}")))));
            var tpl = Upload(site, "Tpl.docx", template.ToArray());
            var run = FlowRun.Run(site, 1, Action(site, tpl[1], tpl[0], "'DataSourceType':'SINGLE_ITEM','ItemID':'1','Query':'','View':''"));
            Assert.True(run.Succeeded, run.ToString());
            // TabChar is mapped to "\t" because its InnerText is empty. Paragraphs alone could not
            // show where the tab ended up.
            Assert.Equal("Task:\tA", string.Concat(Body(site, tpl[0] + "/Reports/Report A.docx").Descendants<Run>().SelectMany(r => r.ChildElements)
                .Select(e => e is TabChar ? "\t" : e.InnerText)));
        }

        /// <summary>The test site with a list Lines whose lookup Task points to Tasks: A has Steel and Cement, B has Drill.</summary>
        internal static string SiteWithLines() => TestSite.Create(TestSite.Tasks.Replace("'Title': 'Tasks',", "'Title': 'Tasks', 'Id': '6c0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d02',")
            .Replace("{ 'Title': 'Documents',", @"{ 'Title': 'Lines', 'Fields': [ { 'InternalName': 'Qty', 'Type': 'Number' },
        { 'InternalName': 'Task', 'Type': 'Lookup', 'LookupList': '6c0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d02' },
        { 'InternalName': 'City', 'Type': 'Lookup', 'LookupList': '6c0b5a0e-5f0e-4b8a-9d36-2f1a4c5e7d01' } ],
      'Items': [ { 'Id': 1, 'Values': { 'Title': 'Steel', 'Qty': 10, 'Task': { 'LookupId': 1, 'LookupValue': 'A' }, 'City': { 'LookupId': 2, 'LookupValue': 'Bergen' } } },
                 { 'Id': 2, 'Values': { 'Title': 'Drill', 'Qty': 1, 'Task': { 'LookupId': 2, 'LookupValue': 'B' } } },
                 { 'Id': 3, 'Values': { 'Title': 'Cement', 'Qty': 4, 'Task': { 'LookupId': 1, 'LookupValue': 'A' }, 'City': { 'LookupId': 1, 'LookupValue': 'Oslo' } } } ] },
    { 'Title': 'Documents',"));

        [Fact]
        public void GenerateDocumentRepeatsALoopOverTheItemsRelatedItems()
        {
            var site = SiteWithLines();
            // The loop markers are runs within one paragraph, so the repeated body stays in that
            // paragraph.
            var tpl = Upload(site, "Tpl.docx", Template(new[] { "Lines of {{Title}}: ", "{{loop Lines}}", "{{Title}}|{{Qty}}|{{City}}; ", "{{end loop}}" }));
            var run = FlowRun.Run(site, 1, Action(site, tpl[1], tpl[0], "'DataSourceType':'SINGLE_ITEM','ItemID':'1','Query':'','View':''"));
            Assert.True(run.Succeeded, run.ToString());
            // Only the Lines whose Task lookup points at item 1 are repeated, Steel and then
            // Cement. Drill belongs to B and is left out. Each pass fills Title, Qty and City from
            // the related line, not from the task.
            Assert.Equal(new[] { "Lines of A: Steel|10|Bergen; Cement|4|Oslo; " }, Paragraphs(site, tpl[0] + "/Reports/Report A.docx"));
        }

        [Fact]
        public void GenerateDocumentTurnsRichTextIntoFormattedParagraphs()
        {
            // The Replace calls depend on the exact text in TestSite.Tasks; if it differs, they
            // change nothing and the Notes field is never added.
            var site = TestSite.Create(TestSite.Tasks.Replace("{ 'InternalName': 'Due', 'Type': 'DateTime' }",
                "{ 'InternalName': 'Due', 'Type': 'DateTime' }, { 'InternalName': 'Notes', 'Type': 'Note', 'SchemaXml': '<Field Type=\"Note\" Name=\"Notes\" RichText=\"TRUE\" />' }")
                .Replace("'Title': 'A',", "'Title': 'A', 'Notes': '<div><b>Bold</b> and plain</div>',"));
            var tpl = Upload(site, "Tpl.docx", Template(new[] { "{{Notes}}" }));
            var run = FlowRun.Run(site, 1, Action(site, tpl[1], tpl[0], "'DataSourceType':'SINGLE_ITEM','ItemID':'1','Query':'','View':''"));
            Assert.True(run.Succeeded, run.ToString());
            // The HTML's tags are gone from the text and the div becomes one paragraph.
            Assert.Equal(new[] { "Bold and plain" }, Paragraphs(site, tpl[0] + "/Reports/Report A.docx"));
            // Single fails unless exactly one run carries bold properties, and that run must hold
            // only "Bold".
            Assert.Equal("Bold", Body(site, tpl[0] + "/Reports/Report A.docx").Descendants<Run>().Single(r => r.RunProperties?.Bold != null).InnerText);
        }

        [Fact]
        public void GenerateDocumentBreaksTheLinesOfAPlainMultiLineText()
        {
            var site = TestSite.Create(TestSite.Tasks.Replace("{ 'InternalName': 'Due', 'Type': 'DateTime' }",
                "{ 'InternalName': 'Due', 'Type': 'DateTime' }, { 'InternalName': 'Notes', 'Type': 'Note', 'SchemaXml': '<Field Type=\"Note\" Name=\"Notes\" RichText=\"FALSE\" />' }")
                .Replace("'Title': 'A',", "'Title': 'A', 'Notes': 'Line one\\nLine two',"));
            var tpl = Upload(site, "Tpl.docx", Template(new[] { "{{Notes}}" }));
            var run = FlowRun.Run(site, 1, Action(site, tpl[1], tpl[0], "'DataSourceType':'SINGLE_ITEM','ItemID':'1','Query':'','View':''"));
            Assert.True(run.Succeeded, run.ToString());
            var body = Body(site, tpl[0] + "/Reports/Report A.docx");
            // Empty Text elements are filtered out, so only the two lines' texts count. Exactly
            // one Break must separate them.
            Assert.Equal(new[] { "Line one", "Line two" }, body.Descendants<Text>().Select(t => t.Text).Where(t => t.Length > 0).ToArray());
            Assert.Single(body.Descendants<Break>());
        }

        [Fact]
        public void GenerateDocumentRefusesATemplateThatIsNoWordFile()
        {
            var site = FlowRun.NewSite();
            // The bytes are a valid .docx; only the .txt name differs, so the refusal must come
            // from the file's extension.
            var tpl = Upload(site, "Tpl.txt", Template(new[] { "{{Title}}" }));
            var run = FlowRun.Run(site, 1, Action(site, tpl[1], tpl[0], "'DataSourceType':'SINGLE_ITEM','ItemID':'1','Query':'','View':''"));
            Assert.False(run.Succeeded);
            Assert.Contains("not supported", run.Telemetry);
        }
    }
}
