/*
 * Drives templating of one Excel worksheet in two passes. AssignTagsToPlaceholders rewrites every
 * text cell, passing each placeholder through the shared parser and putting the parser's output in
 * its place, and TagsInWorksheet exposes that parser's data. ReplacePlaceholdersWithData later
 * hands the used range and the evaluated data to the processors manager. The manager fills cells
 * through a writer holding the optional type hints and then post-processes the sheet.
 */
using ClosedXML.Excel;
using zenririx.SPApps.Common.ServerActions.Actions.DocumentGenerator.DocXFileGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public class ExcelWorksheetTemplater
    {
        private readonly ExecutionContext _executionContext;
        private IXLWorksheet _worksheet;
        private readonly PlaceholderParser _parser;
        private readonly ExcelProcessorsManager _processorsManager;

        public ExcelWorksheetTemplater(IXLWorksheet templateWorksheet, ExecutionContext executionContext)
        {
            SetWorksheet(templateWorksheet);
            _executionContext = executionContext;
            _parser = new PlaceholderParser();
            _processorsManager = new ExcelProcessorsManager(executionContext);
        }

        private IXLWorksheet GetWorksheet()
        {
            return _worksheet;
        }

        private void SetWorksheet(IXLWorksheet worksheet)
        {
            _worksheet = worksheet;
        }

        private PlaceholderParser GetTagParser()
        {
            return _parser;
        }

        private ExcelProcessorsManager GetProcessorsManager()
        {
            return _processorsManager;
        }

        private ExecutionContext GetExecutionContext()
        {
            return _executionContext;
        }

        public List<ScopeData> TagsInWorksheet => GetTagParser().GetParserData();

        /// <summary>The pictures the image and HTML tags put in cells, written into the saved workbook.</summary>
        public IList<ExcelInCellPicture> InCellPictures => GetProcessorsManager().InCellPictures;

        public IXLWorksheet AssignTagsToPlaceholders()
        {
            foreach (IXLCell cell in GetWorksheet().CellsUsed())
            {
                // Cells holding numbers, dates or other non-text values are left as they are.
                if (cell.Value.IsText)
                {
                    string cellText = cell.Value.GetText();
                    List<string> placeholders = DocXUtility.GetPlaceholders(cellText);
                    string newCellText = cellText;

                    foreach (string placeholder in placeholders)
                    {
                        // GetPlaceholders yields the text between the delimiters, so the
                        // delimiters are added back to find the full placeholder, and Replace
                        // swaps every occurrence in the cell at once.
                        string fullPlaceholder = Delimiters.StartDelimiter + placeholder + Delimiters.EndDelimiter;
                        string result = GetTagParser().Process(placeholder);
                        newCellText = newCellText.Replace(fullPlaceholder, result);
                    }

                    // The cell is written back even when no placeholder changed it.
                    cell.Value = newCellText;
                }
            }

            // Returns the same worksheet object, which now holds the parser output instead of the
            // original placeholders.
            return GetWorksheet();
        }

        /// <summary>
        /// Replaces the placeholders in the used range of the worksheet with values from <paramref name="evaluatedData"/>.
        /// <paramref name="valueTypes"/> is keyed by placeholder key and handed to the cell writer; it may be null.
        /// </summary>
        public void ReplacePlaceholdersWithData(DocXEvaluationResultMapping evaluatedData, IDictionary<string, ExcelValueTypeHint> valueTypes = null)
        {
            var firstCell = GetWorksheet().FirstCellUsed();
            var lastCell = GetWorksheet().LastCellUsed();

            // A sheet with no used cells is left untouched, and post-processing is skipped as
            // well.
            if (firstCell != null && lastCell != null)
            {
                IXLRange workingRange = GetWorksheet().Range(firstCell, lastCell);
                // A new writer per call carries the type hints for this run only.
                var cellWriter = new ExcelCellWriter(valueTypes);
                // The data passes through Prepare before the root range is processed, and
                // post-processing runs only after every tag has been handled.
                GetProcessorsManager().ProcessRoot(workingRange, GetProcessorsManager().Prepare(evaluatedData), cellWriter);
                GetProcessorsManager().PostProcess(GetExecutionContext(), GetWorksheet());
            }
        }
    }
}
