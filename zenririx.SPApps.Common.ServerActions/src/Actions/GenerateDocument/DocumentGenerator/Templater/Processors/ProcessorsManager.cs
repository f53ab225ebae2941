using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.If;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Literal;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Loop;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.HTML;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Link;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors
{
    /// <summary>
    /// Manges process of building the document for Template rendering.
    /// </summary>
    public class ProcessorsManager
    {
        private readonly ImageProcessor imageProcessor;
        private readonly List<BaseProcessor> allProcessors;
        private readonly ValueProcessor defaultProcessor;
        public ProcessorsManager()
        {
            imageProcessor = new ImageProcessor();
            defaultProcessor = new ValueProcessor();
            // Order matters: Prepare and tag lookup run in this order, so the first processor
            // whose CanProcess matches a tag wins.
            allProcessors = new List<BaseProcessor>()
            {
                new IfProcessor(),
                new ValueProcessor(),
                new ExpressionProcessor(),
                new LoopProcessor(this),
                imageProcessor,
                new LinkProcessor(),
                new HTMLProcessor(imageProcessor)
            };
        }

        /// <summary>
        /// Returns Available tag processors.
        /// </summary>
        /// <returns>
        /// The tag processor.
        /// </returns>
        private List<BaseProcessor> Processors
        {
            get
            {
                return allProcessors;
            }
        }

        /// <summary>
        /// Prepares the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public DocXEvaluationResultMapping Prepare(DocXEvaluationResultMapping data)
        {
            // A new list holding the same result objects; processors may change TagValue on them.
            DocXEvaluationResultMapping modifiedData = new DocXEvaluationResultMapping()
            {
                EvaluatedResults = new List<DocxEvaluatedResults>(data.EvaluatedResults)
            };

            // Each processor receives the previous processor's output, so link ids set here are
            // visible to later stages.
            foreach (BaseProcessor processor in Processors)
            {
                modifiedData = processor.PrepareData(modifiedData);
            }

            return modifiedData;
        }

        /// <summary>
        /// Processes the elements and check for associated processor and process the value
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="values">The values.</param>
        public void Process(List<OpenXmlElement> elements, DocXEvaluationResultMapping values)
        {
            foreach (DocxEvaluatedResults value in values.EvaluatedResults)
            {
                // If there are more rows and tags in the same structure multiple tags can be replaced in the same iteration.
                string tag = value.Tag;
                // Only the first run matching each tag in the elements is processed per call;
                // repeated tags rely on loop copies being processed separately.
                ContainerData data = DocXUtility.GetRunDataByPattern(elements, Delimiters.GetTagPattern(tag));
                // Tags absent from the elements are skipped without error.
                if (data != null && data.Container != null)
                {
                    object tagValue = value.TagValue;
                    GetTagProcessor(tag).Process(tag, data, tagValue);
                }
            }
        }
        /// <summary>
        /// Posts the process to all applicable processors.
        /// </summary>
        /// <param name="wordprocessingDocument">The wordprocessing document.</param>
        public void PostProcess(ExecutionContext executionContext, WordprocessingDocument wordprocessingDocument)
        {
            // Runs once after all values are placed, since post processors such as links need the
            // final text.
            foreach (BaseProcessor processor in GetProcessorsForPostProcess())
            {
                processor.PostProcess(executionContext, wordprocessingDocument);
            }
        }
        /// <summary>
        /// Gets the tag processor.
        /// </summary>
        /// <param name="tagNameToFind">The tag name to find.</param>
        /// <returns>
        /// Tag processor accordingly.
        /// </returns>
        private BaseProcessor GetTagProcessor(string tagNameToFind)
        {
            BaseProcessor processor = Processors.Where(i => i.CanProcess(tagNameToFind)).FirstOrDefault();
            if (processor == null)
            {
                // Unknown tags fall back to a plain value replacement.
                return new ValueProcessor();
            }
            return processor;
        }
        /// <summary>
        /// Gets the processors that are need to process for post process.
        /// </summary>
        /// <returns>
        /// Returns all post processor.
        /// </returns>
        private List<BaseProcessor> GetProcessorsForPostProcess()
        {
            return Processors.Where(i => i.CanPostProcess()).ToList();
        }
    }
}
