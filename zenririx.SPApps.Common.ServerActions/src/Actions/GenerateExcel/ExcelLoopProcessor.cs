using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Loop;
using Templater = zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;
using ClosedXML.Excel;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// Processor for the "Loop" tag in an Excel template.
    /// Iterates over each item in a collection, evaluating the child tags for each item and inserting the results into an existing template.
    /// This assumes an Excel template being processed and the loop will insert rows as needed to repeat the loop tag's content
    /// </summary>
    internal class ExcelLoopProcessor : BaseExcelProcessor
    {
        private readonly ExcelProcessorsManager processorsManager;

        public ExcelLoopProcessor(ExcelProcessorsManager processorsManager) : base(Templater.SupportedTags.Loop)
        {
            this.processorsManager = processorsManager;
        }

        private ExcelProcessorsManager GetProcessorsManager()
        {
            return processorsManager;
        }       

        /// <summary>
        /// Returns silently when there is no opening tag, but an opening tag without a closing tag
        /// throws. The value must be a List&lt;object&gt;, or the cast throws.
        /// </summary>
        public override void Process(string tagName, object value, IXLRange workingRange)
        {
            string openTag = Delimiters.StartDelimiter + Delimiters.TagStartDelimiter + tagName + Delimiters.EndDelimiter;
            string closeTag = Delimiters.StartDelimiter + Delimiters.TagEndDelimiter + tagName + Delimiters.EndDelimiter;
            IXLCell startCell = workingRange.Search(openTag, System.Globalization.CompareOptions.Ordinal).FirstOrDefault();
            IXLCell endCell = workingRange.Search(closeTag, System.Globalization.CompareOptions.Ordinal).FirstOrDefault();
            if (startCell == null)
            {
                return;
            }

            if (endCell == null)
            {
                throw new Exception("No ending tag found for loop tag");
            }

            List<object> items = (List<object>)value;
            // Both tags in one cell repeat the text inline; otherwise whole rows are copied.
            if (IsInSameCell(startCell, endCell))
            {
                RepeatLoopInCell(items, startCell, openTag, closeTag);
                return;
            }

            // Copied multiple cells.  Insert the copied rows below and update the Excel formulas to accommodate the new rows
            startCell.Value = startCell.Value.GetText().Replace(openTag, string.Empty);
            endCell.Value = endCell.Value.GetText().Replace(closeTag, string.Empty);

            IXLRange loopRange = workingRange.Range(startCell, endCell);
            ProcessRowLoop(items, loopRange);
        }

        /// <summary>
        /// Repeats inline loop tag cell content for each iteration, updating the cell value.
        /// </summary>
        private void RepeatLoopInCell(List<object> items, IXLCell cell, string openTag, string closeTag)
        {
            XLCellValue currentValue = cell.Value;
            if (!TrySplitInlineTagBody(currentValue.GetText(), openTag, closeTag, out string prefix, out string body, out string suffix))
            {
                // If the body cannot be split out, the cell keeps its tags unchanged.
                return;
            }

            IXLRange loopRange = cell.AsRange();
            System.Text.StringBuilder results = new System.Text.StringBuilder();
            foreach (object item in items)
            {
                cell.Value = body;
                GetProcessorsManager().Process(loopRange, (DocXEvaluationResultMapping)item);

                results.Append(cell.Value.GetText());// cell.Value is updated by processing tasks
            }

            cell.Value = prefix + results.ToString() + suffix;
        }

        /// <summary>
        /// Inserts rows below and updates the ranges for the loop values
        /// </summary>
        /// <param name="items">Objects to loop through and process</param>
        /// <param name="loopRange">Range representing the rows to loop over</param>
        private void ProcessRowLoop(List<object> items, IXLRange loopRange)
        {
            // Example: a loop over rows 5–6 with three items inserts copies at rows 7–8 and 9–10.
            // lastRowOfLoop moves 6 → 8 → 10.
            if (items.Count > 0)
            {
                IXLWorksheet worksheet = loopRange.Worksheet;
                int firstColumn = loopRange.RangeAddress.FirstAddress.ColumnNumber;
                int lastRowOfLoop = loopRange.RangeAddress.LastAddress.RowNumber;
                int rowCount = loopRange.RowCount();

                // find number of rows to copy and create ranges for the loop iterations matching the number of items in the collection
                List<IXLRange> ranges = new List<IXLRange>(items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    if (i == 0)
                    {
                        // First iteration of the processing loop uses the starting cell
                        ranges.Add(loopRange);
                    }
                    else
                    {
                        // Insert and copy the template's rows to create a new loop and save the range
                        worksheet.Row(lastRowOfLoop).InsertRowsBelow(rowCount);
                        // Each copy starts in the loop's first column on the row just below the
                        // previous block.
                        IXLCell columnCell = worksheet.Cell(lastRowOfLoop + 1, firstColumn);
                        IXLRange copy = loopRange.CopyTo(columnCell);
                        ranges.Add(copy);
                        lastRowOfLoop += rowCount;
                    }
                }

                // Process values from the bottom to top since the copied content could alter any un-processed cell references for combined loop in tags
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    // Evaluate the content of the loop
                    GetProcessorsManager().ProcessRoot(ranges[i], (DocXEvaluationResultMapping)items[i], CellWriter); // inserts the content
                }
            }
            else
            {
                // No items, remove content
                loopRange.Clear(XLClearOptions.AllContents);
            }
        }
    }
}
