/*
 * Turns HTML-valued template tags into formatted Excel cell content in two passes.
 * ConvertHtmlMarkedValues first strips HTML markers from evaluated values and flags their tags as
 * inline HTML. PrepareData then swaps each matched tag value for a numbered placeholder and keeps
 * the HTML in a dictionary on the instance. PostProcess later finds every cell holding a
 * placeholder and rewrites it as rich text built from ExcelHtmlConverter runs, adding wrapping, a
 * single hyperlink and any images placed through the shared ExcelImageProcessor. PrepareData must
 * therefore run on the same instance before PostProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.HTML;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.ValuesNormalizers;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System.Web;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class ExcelHtmlProcessor : BaseExcelProcessor
    {
        /// <summary>
        /// Only grows and is never reset, so placeholders stay distinct across every PrepareData
        /// call on this instance, nested calls included.
        /// </summary>
        private int _htmlDataSequence;
        private readonly ExcelImageProcessor _imageProcessor;
        private const string HtmlPlaceholderPrefix = "SKB_HTML_";
        /// <summary>
        /// Maps placeholder to HTML content. PrepareData fills it, PostProcess reads it, and no
        /// entry is ever removed.
        /// </summary>
        private Dictionary<string, HTMLData> _htmlDataValues = new Dictionary<string, HTMLData>();

        /// <summary>
        /// The given image processor is the one that places pictures found in HTML content over the
        /// placeholder's cell.
        /// </summary>
        public ExcelHtmlProcessor(ExcelImageProcessor imageProcessor)
            : base(SupportedTags.Html)
        {
            _imageProcessor = imageProcessor;
        }

        /// <summary>
        /// Edits the mapping tree in place. A string value with markers loses them, and its tag
        /// gains the inline HTML prefix once, so PrepareData later treats it as inline. For a list
        /// value only the first content pair is examined: without markers the scan stops, and with
        /// markers it is replaced by the stripped text. Nested mappings in the list are visited
        /// whatever that check found.
        /// </summary>
        internal static void ConvertHtmlMarkedValues(DocXEvaluationResultMapping data)
        {
            foreach (var entry in data.EvaluatedResults)
            {
                if (entry.TagValue is string tagValue && PlainMultiLineTextNormilizer.HasHtmlMarkers(tagValue))
                {
                    entry.TagValue = PlainMultiLineTextNormilizer.RemoveMarkersFromContent(tagValue);
                    if (!entry.Tag.StartsWith(Delimiters.InlineHtmlOpenTag, StringComparison.OrdinalIgnoreCase))
                    {
                        entry.Tag = Delimiters.InlineHtmlOpenTag + entry.Tag;
                    }
                }
                else if (entry.TagValue is IList<object> dataList)
                {
                    for (var index = 0; index < dataList.Count; index++)
                    {
                        var item = dataList[index];
                        if (item is KeyValuePair<string, object> keyValuePair
                            && keyValuePair.Key.Equals(DocXConstants.TagContentConstant, StringComparison.OrdinalIgnoreCase))
                        {
                            var content = keyValuePair.Value?.ToString() ?? string.Empty;

                            // Stops at the first content pair, so later pairs with the same key
                            // are never examined.
                            if (!PlainMultiLineTextNormilizer.HasHtmlMarkers(content))
                            {
                                break;
                            }

                            var normalizedContent = PlainMultiLineTextNormilizer.RemoveMarkersFromContent(content);

                            // A KeyValuePair is immutable, so the list slot is replaced rather
                            // than edited.
                            dataList[index] = new KeyValuePair<string, object>(DocXConstants.TagContentConstant, normalizedContent);

                            if (!entry.Tag.StartsWith(Delimiters.InlineHtmlOpenTag, StringComparison.OrdinalIgnoreCase))
                            {
                                entry.Tag = Delimiters.InlineHtmlOpenTag + entry.Tag;
                            }

                            break;
                        }
                    }

                    foreach (var item in dataList)
                    {
                        if (item is DocXEvaluationResultMapping)
                        {
                            ConvertHtmlMarkedValues((DocXEvaluationResultMapping)item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The new list holds the same entry objects as the input. Tag and value changes made here
        /// therefore show up in both the input and the result, including changes from nested calls
        /// whose returned mapping is discarded. Entries whose HTML data can't be created keep their
        /// original value.
        /// </summary>
        public override DocXEvaluationResultMapping PrepareData(DocXEvaluationResultMapping data)
        {
            var processedData = new DocXEvaluationResultMapping
            {
                EvaluatedResults = new List<DocxEvaluatedResults>(data.EvaluatedResults)
            };

            var tagNameText = GetTagNameString();

            for (var index = 0; index < data.EvaluatedResults.Count; index++)
            {
                var evaluationResult = data.EvaluatedResults[index];
                if (evaluationResult.Tag.StartsWith(tagNameText, StringComparison.OrdinalIgnoreCase))
                {
                    var htmlData = HtmlPlaceholderProvider.CreateHtmlData(evaluationResult.TagValue);
                    if (htmlData != null)
                    {
                        // An inline tag keeps the text around the placeholder in its cell. Replace
                        // removes every occurrence of the inline marker from the tag text.
                        if (evaluationResult.Tag.StartsWith(Delimiters.InlineHtmlOpenTag, StringComparison.OrdinalIgnoreCase))
                        {
                            htmlData.Inline = true;
                            evaluationResult.Tag = evaluationResult.Tag.Replace(Delimiters.InlineHtmlOpenTag, string.Empty);
                        }

                        // The counter is bumped before use, giving SKB_HTML_1, SKB_HTML_2 and so
                        // on.
                        var placeholder = string.Format("{0}{1}", HtmlPlaceholderPrefix, ++_htmlDataSequence);
                        _htmlDataValues[placeholder] = htmlData;
                        processedData.EvaluatedResults[index].TagValue = placeholder;
                    }
                }
                else if ((evaluationResult.TagValue as List<object>) != null)
                {
                    foreach (var item in (List<object>)evaluationResult.TagValue)
                    {
                        if (item is DocXEvaluationResultMapping)
                        {
                            PrepareData((DocXEvaluationResultMapping)item);
                        }
                    }
                }
            }

            return processedData;
        }

        public override bool CanPostProcess()
        {
            return true;
        }

        public override void PostProcess(ExecutionContext executionContext, IXLWorksheet worksheet)
        {
            // Longer keys go first because a cell holding SKB_HTML_12 also contains the text
            // SKB_HTML_1, and handling the shorter key first would split the longer placeholder.
            // After each replacement the sheet is searched again until no cell holds the key.
            foreach (var item in _htmlDataValues.OrderByDescending(entry => entry.Key.Length))
            {
                var cell = worksheet.Search(item.Key).FirstOrDefault();
                while (cell != null)
                {
                    ReplaceCellContentWithParsedHTML(executionContext, cell, item.Key, item.Value);
                    cell = worksheet.Search(item.Key).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Only the first occurrence is split out. For the cell text "Total: SKB_HTML_3 units",
        /// beforeText is "Total: " and afterText is " units". Both are kept only for inline HTML;
        /// otherwise the cell holds just the converted HTML.
        /// </summary>
        private void ReplaceCellContentWithParsedHTML(ExecutionContext executionContext, IXLCell cell, string placeholder, HTMLData htmlData)
        {
            var cellValue = cell.GetString();
            var indexOfVar = cellValue.IndexOf(placeholder, StringComparison.Ordinal);
            var beforeText = indexOfVar >= 0 ? cellValue.Substring(0, indexOfVar) : string.Empty;
            var afterText = indexOfVar >= 0 ? cellValue.Substring(indexOfVar + placeholder.Length) : string.Empty;

            // Entities are decoded and the template's newline delimiter becomes a real line feed,
            // so the converter sees plain markup and actual line breaks.
            var conversionResult = ExcelHtmlConverter.Convert(System.Web.HttpUtility.HtmlDecode(htmlData.Content).Replace(Delimiters.DelimiterNewLine, "\n"));

            // Clearing the value first lets the rich text start empty rather than around the
            // placeholder.
            cell.Value = string.Empty;
            var richText = cell.CreateRichText();

            if (htmlData.Inline && beforeText.Length > 0)
            {
                richText.AddText(beforeText);
            }

            // Formatting is applied only where the converter set it. A null colour, no size, an
            // empty font name and baseline alignment all leave the cell's default font.
            foreach (var run in conversionResult.Runs)
            {
                var richRun = richText.AddText(run.Text);

                if (run.Bold)
                {
                    richRun.SetBold();
                }

                if (run.Italic)
                {
                    richRun.SetItalic();
                }

                if (run.Underline)
                {
                    richRun.SetUnderline();
                }

                if (run.Strikethrough)
                {
                    richRun.SetStrikethrough();
                }

                if (run.FontColor != null)
                {
                    richRun.SetFontColor(run.FontColor);
                }

                if (run.FontSize.HasValue)
                {
                    richRun.SetFontSize(run.FontSize.Value);
                }

                if (!string.IsNullOrEmpty(run.FontName))
                {
                    richRun.SetFontName(run.FontName);
                }

                if (run.VerticalAlignment != XLFontVerticalTextAlignmentValues.Baseline)
                {
                    richRun.SetVerticalAlignment(run.VerticalAlignment);
                }
            }

            if (htmlData.Inline && afterText.Length > 0)
            {
                richText.AddText(afterText);
            }

            // Without wrapping, the line feeds in the text would not show as separate lines.
            if (conversionResult.HasLineBreaks)
            {
                cell.Style.Alignment.WrapText = true;
            }

            // A cell takes one hyperlink, so a link is set only when the HTML held exactly one.
            // With none or several links the cell gets none, and an href that can't be resolved is
            // skipped.
            if (conversionResult.HyperlinkUrls.Count == 1)
            {
                var hyperlinkUrl = ResolveHyperlink(executionContext, conversionResult.HyperlinkUrls[0]);
                if (hyperlinkUrl != null)
                {
                    cell.SetHyperlink(new XLHyperlink(hyperlinkUrl));
                }
            }

            AddImagesToCell(executionContext, cell, conversionResult.Images);
        }

        /// <summary>
        /// Places images left to right over the cell. Each placed image moves the next one right by
        /// its width plus 4 pixels, so widths of 100 and 50 give offsets of 0 and 104. A failed or
        /// skipped image returns 0 and leaves the offset unchanged, so one bad image doesn't abort
        /// the cell.
        /// </summary>
        private void AddImagesToCell(ExecutionContext executionContext, IXLCell cell, List<ExcelHtmlImage> images)
        {
            var resizeOffset = 0;

            foreach (var image in images)
            {
                // PlaceOverCell makes the image processor float the picture at the offset instead
                // of sizing the column to it.
                var imageData = new zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image.ImageData
                {
                    Url = image.Src,
                    Width = image.Width,
                    Height = image.Height,
                    PlaceOverCell = true
                };

                var newWidth = _imageProcessor.TryAddPictureToCell(executionContext, cell, imageData, resizeOffset);
                if (newWidth > 0)
                {
                    resizeOffset += (newWidth + 4);
                }
            }
        }

        /// <summary>
        /// Returns null for empty, blank or fragment-only (#...) hrefs, and returns absolute URLs
        /// as they are.
        /// </summary>
        public static Uri ResolveHyperlink(ExecutionContext executionContext, string href)
        {
            var normalizedHref = href?.Trim();
            if (string.IsNullOrEmpty(normalizedHref) || normalizedHref.StartsWith("#", StringComparison.Ordinal))
            {
                return null;
            }

            if (Uri.TryCreate(normalizedHref, UriKind.Absolute, out var absoluteUri))
            {
                return absoluteUri;
            }

            // A relative href is split at the first ? or #. Only the path is resolved against the
            // web URL, and the query or fragment is appended afterwards: docs/a.pdf?v=2 gives the
            // path docs/a.pdf and the suffix ?v=2.
            var queryStart = normalizedHref.IndexOfAny(new[] { '?', '#' });
            var path = queryStart < 0 ? normalizedHref : normalizedHref.Substring(0, queryStart);
            var suffix = queryStart < 0 ? string.Empty : normalizedHref.Substring(queryStart);

            // A path that doesn't parse as a relative URI gives null, as does a combined result
            // that isn't a valid absolute URI.
            if (!Uri.TryCreate(path, UriKind.Relative, out var relativeUri))
            {
                return null;
            }

            var serverRelativePath = UrlUtility.EnsureMakeAbsoluteUrl(UrlUtility.MakeSiteRelativeUrl(path, executionContext.WebUrl), executionContext.WebUrl);
            return Uri.TryCreate(serverRelativePath + suffix, UriKind.Absolute, out var resolvedAbsoluteUri)
                ? resolvedAbsoluteUri
                : null;
        }
    }

    /// <summary>
    /// Holds one span of uniformly formatted text from ExcelHtmlConverter, written as one rich text
    /// run.
    /// </summary>
    public class ExcelHtmlRun
    {
        public string Text { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool Strikethrough { get; set; }
        public XLColor FontColor { get; set; }
        public double? FontSize { get; set; }
        public string FontName { get; set; }
        public XLFontVerticalTextAlignmentValues VerticalAlignment { get; set; }
    }
}
