/*
 * Handles If blocks in an Excel template by finding the first start and end tag for a tag name in
 * the working range and keeping or dropping what lies between them, based on a boolean value. When
 * both tags sit in one cell, only that cell's text is rewritten. When the tags span cells, a true
 * value removes the tag text, and a false value clears the whole rectangle from the start cell to
 * the end cell.
 */
using ClosedXML.Excel;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using DocumentFormat.OpenXml.Packaging;
using Templater = zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;
using System;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class ExcelIfProcessor : BaseExcelProcessor
    {
        public ExcelIfProcessor() : base(Templater.SupportedTags.If) { }

        public override void Process(string tagName, object value, IXLRange workingRange)
        {
            var startTag = Delimiters.StartDelimiter + Delimiters.TagStartDelimiter + tagName + Delimiters.EndDelimiter;
            var endTag = Delimiters.StartDelimiter + Delimiters.TagEndDelimiter + tagName + Delimiters.EndDelimiter;

            var startTagCell = workingRange.Search(startTag).FirstOrDefault();
            var endTagCell = workingRange.Search(endTag).FirstOrDefault();

            if (startTagCell != null)
            {
                // A start tag without an end tag is a template error, while an end tag without a
                // start tag is ignored.
                if (endTagCell == null)
                {
                    throw new Exception("Excel template missing If end tag");
                }

                // Null becomes an empty string, and any text other than some casing of "true"
                // fails to parse, so both cases give false.
                bool.TryParse((value ?? "").ToString(), out var condition);

                if (IsInSameCell(startTagCell, endTagCell))
                {
                    ReplaceSameCellIfBranch(condition, startTagCell, startTag, endTag);
                    return;
                }

                if (condition)
                {
                    startTagCell.Value = startTagCell.Value.GetText().Replace(startTag, string.Empty);
                    endTagCell.Value = endTagCell.Value.GetText().Replace(endTag, string.Empty);
                }
                else
                {
                    workingRange.Range(startTagCell, endTagCell).Clear(XLClearOptions.Contents | XLClearOptions.Comments);
                }
            }
        }

        private void ReplaceSameCellIfBranch(bool condition, IXLCell cell, string startTag, string endTag)
        {
            if (!TrySplitInlineTagBody(cell.Value.GetText(), startTag, endTag, out var prefix, out var body, out var suffix))
            {
                return;
            }

            cell.Value = condition
                ? prefix + body + suffix
                : prefix + suffix;
        }
    }
}
