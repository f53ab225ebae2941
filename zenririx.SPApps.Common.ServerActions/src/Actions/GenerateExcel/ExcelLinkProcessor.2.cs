/*
 * Fills a link placeholder in an Excel template range with visible link text and, when a target
 * can be resolved, a hyperlink. Process finds the first cell containing the delimited tag and
 * turns the value list into a URL and display text through LinkPlaceholderProvider. It then
 * rewrites the cell so that the link text replaces only the tag.
 */
using ClosedXML.Excel;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Link;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class ExcelLinkProcessor : BaseExcelProcessor
    {
        private readonly ExecutionContext _executionContext;

        public ExcelLinkProcessor(ExecutionContext executionContext)
            : base(GenerateDocument.DocumentGenerator.Templater.SupportedTags.Link)
        {
            _executionContext = executionContext;
        }

        /// <summary>
        /// One shared colour, built once from a hex constant, is used for both the whole-cell style
        /// and the rich-text run.
        /// </summary>
        private static readonly XLColor LinkColor = XLColor.FromHtml(OfficeConstants.Cellimages.Hyperlink.LinkColorHex);

        public override void Process(string tagName, object value, IXLRange workingRange)
        {
            string tagPlaceholder = Delimiters.StartDelimiter + tagName + Delimiters.EndDelimiter;
            IXLCell targetCell = workingRange.Search(tagPlaceholder, CompareOptions.Ordinal, false).FirstOrDefault();
            if (targetCell == null)
            {
                return;
            }

            // Values of any other type are ignored, and the placeholder stays in the cell.
            List<object> valueList = value as List<object>;
            if (valueList == null)
            {
                return;
            }

            string linkUrl;
            string linkText;
            LinkPlaceholderProvider.ResolveLink(LinkPlaceholderProvider.CreateLinkData(valueList), out linkUrl, out linkText);

            Uri parsedUri;
            // An error is raised only for a string that Uri cannot parse even as a relative
            // reference; the parsed result is not used further.
            if (!Uri.TryCreate(linkUrl, UriKind.RelativeOrAbsolute, out parsedUri))
            {
                throw new Exception("BE-ELINKP-001: Invalid hyperlink target format: " + linkUrl);
            }

            string existing = targetCell.GetString();
            // Splits the cell text around the first occurrence of the tag, so with placeholder P
            // the text "See P now" gives before "See " and after " now".
            int startIndex = existing.IndexOf(tagPlaceholder, StringComparison.Ordinal);
            string before = existing.Substring(0, startIndex);
            string after = existing.Substring(startIndex + tagPlaceholder.Length);

            // When the tag is the whole text, the cell value and whole-cell font carry the link
            // look; otherwise rich text styles only the link run and leaves the surrounding text
            // unstyled.
            if (before.Length == 0 && after.Length == 0)
            {
                targetCell.Value = linkText;
                targetCell.Style.Font.FontColor = LinkColor;
                targetCell.Style.Font.Underline = XLFontUnderlineValues.Single;
            }
            else
            {
                targetCell.Value = string.Empty;
                IXLRichText richText = targetCell.CreateRichText();
                if (before.Length > 0) richText.AddText(before);
                richText.AddText(linkText).SetFontColor(LinkColor).SetUnderline();
                if (after.Length > 0) richText.AddText(after);
            }

            // The hyperlink is attached only when ResolveHyperlink yields a Uri; a null result
            // leaves styled text without a link.
            Uri uri = ExcelHtmlProcessor.ResolveHyperlink(_executionContext, linkUrl);
            if (uri != null)
            {
                targetCell.SetHyperlink(new XLHyperlink(uri, linkText));
            }
        }
    }
}
