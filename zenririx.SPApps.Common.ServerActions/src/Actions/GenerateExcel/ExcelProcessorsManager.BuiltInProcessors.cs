/*
 * Holds the built-in tag processors and routes each evaluated tag to one of them. A tag goes to
 * the first processor in list order that accepts it, so the list order decides overlaps, and
 * unmatched tags fall back to value handling.
 */
using ClosedXML.Excel;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;
using DocumentFormat.OpenXml.Packaging;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    public partial class ExcelProcessorsManager
    {
        private readonly List<BaseExcelProcessor> _processorsCollection;

        public ExcelProcessorsManager()
        {
            // The Loop processor receives this manager, so nested tags inside a loop body are
            // routed through the same processors.
            _processorsCollection = new List<BaseExcelProcessor>
            {
                new ExcelValueProcessor(),
                new ExcelExpressionProcessor(),
                new ExcelLoopProcessor(this),
                new ExcelIfProcessor()
            };
        }

        private List<BaseExcelProcessor> ProcessorsCollection()
        {
            return _processorsCollection;
        }

        private void ProcessTags(IXLRange context, DocXEvaluationResultMapping values, ExcelCellWriter cellWriter)
        {
            foreach (var tagResult in values.EvaluatedResults)
            {
                var tagName = tagResult.Tag;
               
                var processor = FindProcessor(tagName);
                    // Processors are shared instances, so the writer is set before each call and
                    // overwrites whatever an earlier call left.
                    processor.CellWriter = cellWriter;
                    processor.Process(tagName, tagResult.TagValue, context);
            }
        }

        public void PostProcess(ExecutionContext executionContext, WordprocessingDocument wordprocessingDocument)
        {
            foreach (var processor in EnumerateApplicableProcessors())
            {
                processor.PostProcess(executionContext, wordprocessingDocument);
            }
        }

        private BaseExcelProcessor FindProcessor(string tagName)
        {
            var genericProcessor = ProcessorsCollection().Where(p => p.AcceptsGeneric(tagName)).FirstOrDefault();

            if (genericProcessor == null)
            {
                // A fresh instance, not the one in the list, handles unmatched tags.
                var valueProcessor = new ExcelValueProcessor();
                return valueProcessor;
            }

            return genericProcessor;
        }

        private List<BaseExcelProcessor> EnumerateApplicableProcessors()
        {
            // Only processors that report themselves applicable take part in post-processing.
            return ProcessorsCollection().Where(p => p.IsApplicable()).ToList();
        }
    }
}
