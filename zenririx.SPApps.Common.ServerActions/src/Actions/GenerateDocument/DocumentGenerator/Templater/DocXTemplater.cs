/*
 * Fills a .docx held in a MemoryStream in one of two ways. ProcessDocument replaces delimited
 * placeholders inside each run with the output of a PlaceholderParser. SetData fills the template
 * with evaluated data: a ProcessorsManager first prepares the data, then processes the document's
 * root elements, and post-processes after the document is saved. Both methods open the same stream
 * for editing, save, rewind it to position zero and return that same stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using zenririx.SPApps.Common.ServerActions.Actions.DocumentGenerator.DocXFileGenerator;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Localizers;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater
{
    public class DocXTemplater : IOfficeTemplater
    {
        private readonly PlaceholderParser parser;
        private readonly ExecutionContext executionContext;

        private readonly ProcessorsManager processorsManager;

        /// <summary>
        /// Parser and execution context come from the caller, while the ProcessorsManager is
        /// created here and owned by this templater.
        /// </summary>
        public DocXTemplater(PlaceholderParser parser, ExecutionContext executionContext)
        {
            this.parser = parser;
            this.executionContext = executionContext;
            this.processorsManager = new ProcessorsManager();
        }

        private PlaceholderParser PlaceholderParser
        {
            get
            {
                return this.parser;
            }
        }

        private ExecutionContext ExecutionContext
        {
            get
            {
                return this.executionContext;
            }
        }

        private ProcessorsManager ProcessorManagers
        {
            get
            {
                return this.processorsManager;
            }
        }

        /// <summary>
        /// Processes the document.
        /// </summary>
        /// <param name="fileStream">The memory stream of the docx file.</param>
        /// <returns>The processed memory stream.</returns>
        public MemoryStream ProcessDocument(MemoryStream fileStream)
        {
            using (WordprocessingDocument processingDocument = WordprocessingDocument.Open(fileStream, true))
            {
                List<Run> containersRuns = DocXUtility.GetAllRunsToProcess(processingDocument);
                // The loop runs over a copy of the list, and only each run's Text children are
                // edited.
                foreach (Run containerRun in containersRuns.ToList())
                {
                    // InnerText joins all Text children, so a tag split across several Text
                    // elements is still found in this string.
                    string value = containerRun.InnerText;
                    List<string> placeholders = DocXUtility.GetPlaceholders(value);
                    string newvalue = value;
                    List<KeyValuePair<string, string>> replacements = new List<KeyValuePair<string, string>>();
                    foreach (string placeholder in placeholders)
                    {
                        // The searched tag is the placeholder name wrapped in the start and end
                        // delimiters.
                        string oldTag = Delimiters.StartDelimiter + placeholder + Delimiters.EndDelimiter;
                        string placeholderToProcess = placeholder;
                        string processResult = this.PlaceholderParser.Process(placeholderToProcess);
                        // Replace changes every occurrence, so a repeated placeholder is fully
                        // replaced on its first pass. Each pair is also recorded, in order, to
                        // replay against the individual Text children.
                        newvalue = newvalue.Replace(oldTag, processResult);
                        replacements.Add(new KeyValuePair<string, string>(oldTag, processResult));
                    }

                    if (placeholders.Count > 0)
                    {
                        // Each Text child is updated in place when every tag sits within a single
                        // Text, so other run children keep their position between the text pieces.
                        List<Text> texts = containerRun.Elements<Text>().ToList();
                        // Applies the recorded replacements in order to each Text on its own. If a
                        // tag is split between two Texts, neither piece matches, the joined pieces
                        // differ from newvalue and the fallback below runs.
                        List<string> pieces = texts.Select(t => replacements.Aggregate(t.Text, (s, r) => s.Replace(r.Key, r.Value))).ToList();
                        if (string.Concat(pieces) == newvalue)
                        {
                            for (int i = 0; i < texts.Count; i++)
                            {
                                texts[i].Text = pieces[i];
                                // Preserve keeps leading and trailing spaces of the replaced text
                                // when Word reads it.
                                texts[i].Space = SpaceProcessingModeValues.Preserve;
                            }
                        }
                        else
                        {
                            // Otherwise only Text children are replaced. Other run children stay in
                            // place, and the new text is appended after them.
                            containerRun.RemoveAllChildren<Text>();
                            // The whole replaced text goes into a single new Text as the run's
                            // last child.
                            containerRun.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Text(newvalue) { Space = SpaceProcessingModeValues.Preserve });
                        }
                    }
                }

                // Writes the edited parts back into fileStream before it is rewound.
                processingDocument.Save();
            }

            // Saving leaves the position at the end, so the caller would otherwise read nothing.
            fileStream.Seek(0, SeekOrigin.Begin);
            return fileStream;
        }

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="fileStream">The memory stream to the docx file.</param>
        /// <param name="evaluatedData">The evaluated data.</param>
        /// <returns>The processed memory stream.</returns>
        public MemoryStream SetData(MemoryStream fileStream, DocXEvaluationResultMapping evaluatedData, string creator)
        {
            // prepopulate data
            DocXEvaluationResultMapping preparedData = this.ProcessorManagers.Prepare(evaluatedData);

            // get processing document
            using (WordprocessingDocument processingDocument = WordprocessingDocument.Open(fileStream, true))
            {
                // The same creator name is written as both the package author and the last
                // modifier.
                this.SetPackageProperties(processingDocument, creator);

                // get a list of all root elements to process
                List<OpenXmlElement> mainContainers = DocXUtility.GetAllRootElements(processingDocument);

                // process the elements with the prepared data
                this.ProcessorManagers.Process(mainContainers, preparedData);
                // The document is saved before PostProcess, which receives the still-open document
                // together with the execution context.
                processingDocument.Save();

                this.ProcessorManagers.PostProcess(this.ExecutionContext, processingDocument);
            }

            // Rewinds the stream after the document is disposed, so the caller reads the final
            // package from its start.
            fileStream.Seek(0, SeekOrigin.Begin);
            return fileStream;
        }

        private void SetPackageProperties(WordprocessingDocument processingDocument, string creator)
        {
            processingDocument.PackageProperties.Creator = creator;
            processingDocument.PackageProperties.LastModifiedBy = creator;
        }
    }
}
