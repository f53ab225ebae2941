/*
 * Expands Loop blocks in an Excel template by repeating the part between the first start and end
 * tag once per item of a list value. Each copy is filled with that item's values by the processors
 * manager passed in, so tags inside the body go through the same processors. Tags in one cell are
 * expanded as text in place, while tags across cells make the block be copied into newly inserted
 * rows.
 */
using ClosedXML.Excel;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    internal class ExcelLoopProcessor : BaseExcelProcessor
    {
        private readonly ExcelProcessorsManager _processorsManager;

        public ExcelLoopProcessor(ExcelProcessorsManager processorsManager) : base(Templater.SupportedTags.Loop)
        {
            _processorsManager = processorsManager;
        }

        private ExcelProcessorsManager ProcessorsManager()
        {
            return _processorsManager;
        }

        public override void Process(string tagName, object value, IXLRange workingRange)
        {
            var startTag = Delimiters.StartDelimiter + Delimiters.TagStartDelimiter + tagName + Delimiters.EndDelimiter;
            var endTag = Delimiters.StartDelimiter + Delimiters.TagEndDelimiter + tagName + Delimiters.EndDelimiter;

            var startTagCell = workingRange.Search(startTag).FirstOrDefault();
            var endTagCell = workingRange.Search(endTag).FirstOrDefault();

            if (startTagCell != null)
            {
                if (endTagCell == null)
                    throw new Exception("Excel template missing Loop end tag");

                // The value must be a List<object> whose items are DocXEvaluationResultMapping
                // instances, because later casts require both.
                var listValue = (List<object>)value;

                if (IsInSameCell(startTagCell, endTagCell))
                {
                    ReplaceSameCellTagBody(listValue, startTagCell, startTag, endTag);
                    return;
                }

                // The tags are stripped before any copying, so no copy of the block carries them.
                startTagCell.Value = startTagCell.Value.GetText().Replace(startTag, string.Empty);
                endTagCell.Value = endTagCell.Value.GetText().Replace(endTag, string.Empty);

                var loopRange = workingRange.Range(startTagCell, endTagCell);

                ReplaceTagBodyWithList(listValue, loopRange);
            }
        }

        private void ReplaceSameCellTagBody(List<object> listValue, IXLCell cell, string startTag, string endTag)
        {
            if (!TrySplitInlineTagBody(cell.Value.GetText(), startTag, endTag, out var prefix, out var body, out var suffix))
            {
                return;
            }

            var subCell = cell.AsRange();
            var builder = new StringBuilder();

            // The cell is reused as scratch space: it is reset to the body, processed with one
            // item's values, and its text is appended. With prefix "A", suffix "B" and two items
            // rendering the body as "1" and "2", the cell ends as "A12B".
            foreach (var item in listValue)
            {
                cell.Value = body;
                ProcessorsManager().Process(subCell, (DocXEvaluationResultMapping)item);
                builder.Append(cell.Value.GetText());
            }

            cell.Value = prefix + builder.ToString() + suffix;
        }

        private void ReplaceTagBodyWithList(List<object> listValue, IXLRange loopRange)
        {
            if (listValue.Count > 0)
            {
                var cloneCount = listValue.Count;
                var worksheet = loopRange.Worksheet;
                var startCol = loopRange.RangeAddress.FirstAddress.ColumnNumber;
                var endRow = loopRange.RangeAddress.LastAddress.RowNumber;
                var loopRows = loopRange.RowCount();
                var clonedRanges = new List<IXLRange>(cloneCount);

                // The first item reuses the original block, and each further item inserts as many
                // rows as the block has below the last copy and copies the block there. For a
                // block on rows 5 to 6 and three items, the copies land on rows 7 to 8 and 9 to
                // 10.
                for (int i = 0; i < cloneCount; i++)
                {
                    if (i == 0)
                    {
                        clonedRanges.Add(loopRange);
                    }
                    else
                    {
                        worksheet.Row(endRow).InsertRowsBelow(loopRows);
                        var nextCell = worksheet.Cell(endRow + 1, startCol);
                        var copied = loopRange.CopyTo(nextCell);
                        clonedRanges.Add(copied);
                        endRow += loopRows;
                    }
                }

                // Copies are filled from the bottom up, so rows that a nested loop inserts inside
                // one copy only push down copies that are already filled.
                for (int i = cloneCount - 1; i >= 0; i--)
                {
                    ProcessorsManager().ProcessRoot(clonedRanges[i], (DocXEvaluationResultMapping)listValue[i], CellWriter);
                }
            }
            else
            {
                // An empty list blanks the block, including the cells that held the tags.
                loopRange.Clear(XLClearOptions.Contents | XLClearOptions.Comments);
            }
        }
    }
}
