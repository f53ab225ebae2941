/*
 * Replaces a link tag in a worksheet with the link's display text, styled as a hyperlink, and
 * attaches the hyperlink when one can be resolved. Only the first cell containing the tag is
 * handled, and within it only the first occurrence. The tag's value must be a list that
 * LinkPlaceholderProvider turns into a URL and display text. Text outside the tag in the same cell
 * is kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using Templater = zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class ExcelLinkProcessor : BaseExcelProcessor
    {
        private readonly ExecutionContext executionContext;
        /// <summary>
        /// This color is used both when the link fills the whole cell and for the link run inside
        /// rich text.
        /// </summary>
        private static readonly XLColor HyperlinkColor = XLColor.FromHtml("#0563C1");

        public ExcelLinkProcessor(ExecutionContext executionContext)
            : base(Templater.SupportedTags.Link)
        {
            this.executionContext = executionContext;
        }

        public override void Process(string tagName, object value, IXLRange workingRange)
        {
            string openTag = Delimiters.StartDelimiter + tagName + Delimiters.EndDelimiter;
            IXLCell tagCell = workingRange.Search(openTag, System.Globalization.CompareOptions.Ordinal).FirstOrDefault();
            if (tagCell == null)
            {
                return;
            }

            // A value that is not a List<object> leaves the tag text in the cell unchanged.
            if (!(value is List<object> list))
            {
                return;
            }

            Templater.Processors.Link.LinkPlaceholderProvider.ResolveLink(
                Templater.Processors.Link.LinkPlaceholderProvider.CreateLinkData(list), out string url, out string displayText);

            // Relative URLs pass this check too, so only text that Uri cannot parse at all throws.
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out Uri absoluteUri))
            {
                throw new Exception("No valid URL for embedded excel sheets: " + url);
            }

            string cellRaw = tagCell.GetString();
            int idx = cellRaw.IndexOf(openTag, StringComparison.Ordinal);
            string prefix = cellRaw.Substring(0, idx);
            string suffix = cellRaw.Substring(idx + openTag.Length);

            // If the tag is the whole cell, the entire cell is restyled. Otherwise, for text "See
            // " + tag + " here", only the display-text run is colored and underlined, and the
            // surrounding text keeps the cell style.
            if (prefix.Length == 0 && suffix.Length == 0)
            {
                tagCell.Value = displayText;
                tagCell.Style.Font.FontColor = HyperlinkColor;
                tagCell.Style.Font.Underline = XLFontUnderlineValues.Single;
            }
            else
            {
                tagCell.Value = string.Empty;
                var rich = tagCell.CreateRichText();
                if (prefix.Length > 0)
                {
                    rich.AddText(prefix);
                }

                rich.AddText(displayText).SetFontColor(HyperlinkColor).SetUnderline();
                if (suffix.Length > 0)
                {
                    rich.AddText(suffix);
                }
            }

            Uri hyperlinkUri = ExcelHtmlProcessor.ResolveHyperlink(executionContext, url);
            // The text stays styled as a link even when no hyperlink is resolved.
            if (hyperlinkUri != null)
            {
                tagCell.SetHyperlink(new XLHyperlink(hyperlinkUri, displayText));
            }
        }
    }
}
