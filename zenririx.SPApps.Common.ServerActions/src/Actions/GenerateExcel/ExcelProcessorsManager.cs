/*
 * Holds one instance of each tag processor and drives them over a template. Prepare passes the
 * evaluated results through every processor's PrepareData in list order. ProcessRoot and Process
 * then send each result to the first processor that claims its tag. PostProcess runs the
 * processors that request post-processing. The image processor instance is also handed to the HTML
 * processor, and InCellPictures exposes that instance's list. The loop processor receives this
 * manager so that loop bodies are processed again through it.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator;
using ClosedXML.Excel;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateExcel
{
    /// <summary>
    /// Handles resolving the various tag processors needed for a DocuX template
    /// </summary>
    public partial class ExcelProcessorsManager
    {
        private readonly List<BaseExcelProcessor> processors;
        private readonly ExcelImageProcessor imageProcessor;

        public ExcelProcessorsManager(ExecutionContext executionContext)
        {
            this.imageProcessor = new ExcelImageProcessor();
            // Order matters: GetProcessorForTag picks the first processor whose IsTagMatch accepts
            // the tag, and Prepare chains PrepareData in this order.
            this.processors = new List<BaseExcelProcessor>
            {
                new ExcelValueProcessor(),
                new ExcelExpressionProcessor(),
                new ExcelLoopProcessor(this),
                new ExcelIfProcessor(),
                this.imageProcessor,
                new ExcelLinkProcessor(executionContext),
                new ExcelHtmlProcessor(this.imageProcessor)
            };
        }

        private List<BaseExcelProcessor> GetProcessors()
        {
            return processors;
        }

        private ExcelImageProcessor GetImageProcessor()
        {
            return imageProcessor;
        }

        public IList<ExcelInCellPicture> InCellPictures => GetImageProcessor().InCellPictures;

        public DocXEvaluationResultMapping Prepare(DocXEvaluationResultMapping data)
        {
            // A new list is built from data's results, so processors that add or remove entries
            // change prepData and not data's list. The result objects themselves are shared.
            DocXEvaluationResultMapping prepData = new DocXEvaluationResultMapping()
            {
                EvaluatedResults = new List<DocxEvaluatedResults>(data.EvaluatedResults)
            };

            foreach (BaseExcelProcessor processor in GetProcessors())
            {
                prepData = processor.PrepareData(prepData);
            }

            return prepData;
        }

        /// <summary>
        /// Begin processing the Excel template
        /// </summary>
        public void ProcessRoot(IXLRange workingRange, DocXEvaluationResultMapping values, ExcelCellWriter cellWriter)
        {
            ProcessValues(workingRange, values, cellWriter);
        }

        public void Process(IXLRange workingRange, DocXEvaluationResultMapping values)
        {
            // Passes no cell writer. The loop processor uses this for in-cell loops and
            // ProcessRoot with its own writer for row loops.
            ProcessValues(workingRange, values, null);
        }

        private void ProcessValues(IXLRange workingRange, DocXEvaluationResultMapping values, ExcelCellWriter cellWriter)
        {
            foreach (DocxEvaluatedResults result in values.EvaluatedResults)
            {
                string tag = result.Tag;
                BaseExcelProcessor processor = GetProcessorForTag(tag);
                // Processor instances are shared between calls, so the writer is reassigned before
                // every tag to match the current pass.
                processor.CellWriter = cellWriter;
                processor.Process(tag, result.TagValue, workingRange);
            }
        }

        public void PostProcess(ExecutionContext executionContext, IXLWorksheet worksheet)
        {
            foreach (BaseExcelProcessor processor in GetTagRenderPostProcessors())
            {
                processor.PostProcess(executionContext, worksheet);
            }
        }

        private BaseExcelProcessor GetProcessorForTag(string tag)
        {
            BaseExcelProcessor processor = GetProcessors().Where(p => p.IsTagMatch(tag)).FirstOrDefault();
            // A tag that no listed processor matches is handled by a fresh value processor.
            return processor ?? new ExcelValueProcessor();
        }

        private List<BaseExcelProcessor> GetTagRenderPostProcessors()
        {
            return GetProcessors().Where(p => p.ProvidesTagPostProcessing).ToList();
        }
    }
}
