// Stand-in for the HtmlToOpenXml library (not served by NuGet here), beside its enums the first commit carries
// in this folder: only the members 002 calls, written from those callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.HTML;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image;

namespace HtmlToOpenXml
{
    /// <summary>
    /// Turns an HTML fragment into Word paragraphs, as the HTML processor of the document generation calls it
    /// (the first commit carries only the option enums of this converter; written from its caller). Block
    /// elements (p, div, h1-h6, li, tr, blockquote, pre) start paragraphs, br breaks a line, b/strong, i/em, u,
    /// s/strike, sub/sup and headings format the runs, a list item gets a bullet. An img becomes an image
    /// placeholder of the image processor (which puts the picture in after the HTML is placed), registered
    /// with the HTML processor so that it runs the image processor.
    /// </summary>
    public class HtmlConverter
    {
        /// <summary>
        /// Each match is one of three kinds, tried in order. It is a comment, or a tag (group 1 the
        /// closing slash, group 2 the name, group 3 the raw attribute text), or a run of text up to
        /// the next &lt;. A &lt; that starts neither a tag nor a comment matches none of these and
        /// is dropped.
        /// </summary>
        private static readonly Regex Token = new Regex(@"<!--.*?-->|<(/?)([a-zA-Z0-9]+)([^>]*)>|[^<]+", RegexOptions.Singleline);
        /// <summary>
        /// Group 1 is the attribute name; the value is in group 3 if double-quoted, in group 4 if
        /// single-quoted, and in group 5 if unquoted.
        /// </summary>
        private static readonly Regex Attribute = new Regex(@"([a-zA-Z\-]+)\s*=\s*(""([^""]*)""|'([^']*)'|([^\s>]+))");
        /// <summary>
        /// ul, ol and table are listed so that opening or closing them also ends the current
        /// paragraph, though they never create one themselves.
        /// </summary>
        private static readonly HashSet<string> Blocks = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "tr", "blockquote", "pre", "ul", "ol", "table" };

        private readonly MainDocumentPart mainPart;
        private readonly ImageProcessor imageProcessor;
        private readonly HTMLProcessor htmlProcessor;
        private readonly zenririx.SPApps.Common.ServerActions.ExecutionContext executionContext;

        public HtmlConverter(MainDocumentPart mainPart, ImageProcessor imageProcessor, HTMLProcessor htmlProcessor, zenririx.SPApps.Common.ServerActions.ExecutionContext executionContext)
        {
            this.mainPart = mainPart;
            this.imageProcessor = imageProcessor;
            this.htmlProcessor = htmlProcessor;
            this.executionContext = executionContext;
        }

        /// <summary>
        /// Returns only Paragraph elements, in document order; a null or empty fragment gives an
        /// empty list.
        /// </summary>
        public IList<OpenXmlCompositeElement> Parse(string html)
        {
            var result = new List<OpenXmlCompositeElement>();
            // Stack of the currently open tag names, innermost last; run formatting and the bullet
            // are read from it when a run or paragraph is made.
            var open = new List<string>();
            Paragraph paragraph = null;
            // Paragraphs are created lazily, on the first content after a block boundary. Empty
            // blocks therefore produce nothing, and the bullet reflects the tags open at that
            // moment.
            Func<Paragraph> current = () =>
            {
                if (paragraph == null)
                {
                    paragraph = new Paragraph();
                    if (open.Contains("li"))
                    {
                        paragraph.AppendChild(new Run(new Text("\u2022 ") { Space = SpaceProcessingModeValues.Preserve }));
                    }
                    result.Add(paragraph);
                }
                return paragraph;
            };

            foreach (Match token in Token.Matches(html ?? string.Empty))
            {
                if (token.Value.StartsWith("<!--"))
                {
                    continue;
                }
                if (!token.Groups[2].Success)
                {
                    // Whitespace runs collapse to one space except inside pre; entities are
                    // decoded after the collapsing.
                    string text = HttpUtility.HtmlDecode(open.Contains("pre") ? token.Value : Regex.Replace(token.Value, @"\s+", " "));
                    // Whitespace-only text between blocks is skipped so that indentation in the
                    // source does not create empty paragraphs.
                    if (paragraph == null && string.IsNullOrWhiteSpace(text))
                    {
                        continue;
                    }
                    current().AppendChild(NewRun(open, new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
                    continue;
                }

                string name = token.Groups[2].Value.ToLowerInvariant();
                bool closing = token.Groups[1].Value == "/";
                // Checked before the closing test, so both <br> and </br> add a line break.
                if (name == "br")
                {
                    current().AppendChild(new Run(new Break()));
                }
                else if (name == "img" && !closing)
                {
                    AddImage(current(), open, token.Groups[3].Value);
                }
                else if (closing)
                {
                    // A closing tag pops back to the innermost open tag of that name, dropping
                    // anything opened inside it and left unclosed. A closing tag that was never
                    // opened leaves the stack unchanged.
                    int index = open.LastIndexOf(name);
                    if (index >= 0)
                    {
                        open.RemoveRange(index, open.Count - index);
                    }
                    if (Blocks.Contains(name))
                    {
                        paragraph = null;
                    }
                }
                else if (!token.Groups[3].Value.TrimEnd().EndsWith("/"))
                {
                    // Only tags without a trailing slash are pushed, so <b/> formats nothing. An
                    // opening block tag ends the paragraph before its content starts.
                    if (Blocks.Contains(name))
                    {
                        paragraph = null;
                    }
                    open.Add(name);
                }
            }
            return result;
        }

        private void AddImage(Paragraph paragraph, List<string> open, string attributes)
        {
            // Attributes keyed by lowercased name; when a name repeats, its first occurrence wins.
            var values = Attribute.Matches(attributes).Cast<Match>()
                .GroupBy(m => m.Groups[1].Value.ToLowerInvariant())
                .ToDictionary(g => g.Key, g => g.First().Groups[3].Success ? g.First().Groups[3].Value : g.First().Groups[4].Success ? g.First().Groups[4].Value : g.First().Groups[5].Value);
            // Without an image processor or a non-empty src, the img is dropped without leaving
            // any text.
            if (this.imageProcessor == null || !values.TryGetValue("src", out string src) || string.IsNullOrEmpty(src))
            {
                return;
            }
            var imageData = new ImageData { Url = HttpUtility.HtmlDecode(src), Width = Size(values, "width"), Height = Size(values, "height") };
            string placeholder = this.imageProcessor.AddImagePlaceholder(imageData);
            if (this.htmlProcessor != null)
            {
                // Indexer assignment, so a placeholder returned twice is stored once, with the
                // latest data.
                this.htmlProcessor._imagePlaceholdersCreated[placeholder] = imageData;
            }
            paragraph.AppendChild(NewRun(open, new Text(placeholder)));
        }

        private static double? Size(Dictionary<string, string> values, string name)
        {
            // Strips px and parses with the invariant culture: "120px" gives 120 and "1.5" gives
            // 1.5, while "50%" or a missing attribute gives null.
            return values.TryGetValue(name, out string value) && double.TryParse(value.Replace("px", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out double size) ? size : (double?)null;
        }

        private static Run NewRun(List<string> open, OpenXmlElement content)
        {
            var properties = new RunProperties();
            // The innermost open heading decides the size; th and any heading also make the run
            // bold.
            string heading = open.LastOrDefault(t => t.Length == 2 && t[0] == 'h' && char.IsDigit(t[1]));
            // Properties are appended in the order the WordprocessingML schema requires inside rPr
            // (b, i, strike, sz, u, vertAlign), so a new property has to go in its schema
            // position.
            if (open.Contains("b") || open.Contains("strong") || heading != null || open.Contains("th"))
                properties.AppendChild(new Bold());
            if (open.Contains("i") || open.Contains("em"))
                properties.AppendChild(new Italic());
            if (open.Contains("s") || open.Contains("strike") || open.Contains("del"))
                properties.AppendChild(new Strike());
            if (heading != null)
                properties.AppendChild(new FontSize { Val = (40 - 4 * (heading[1] - '0')).ToString(CultureInfo.InvariantCulture) });
            if (open.Contains("u") || open.Contains("ins"))
                properties.AppendChild(new Underline { Val = UnderlineValues.Single });
            if (open.Contains("sub") || open.Contains("sup"))
                properties.AppendChild(new VerticalTextAlignment { Val = open.Contains("sub") ? VerticalPositionValues.Subscript : VerticalPositionValues.Superscript });
            var run = new Run();
            // An empty rPr is left out, so plain text becomes a bare run.
            if (properties.HasChildren)
                run.AppendChild(properties);
            run.AppendChild(content);
            return run;
        }
    }
}
