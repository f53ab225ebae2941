/*
 * Renders HTML tag values as Word content in two passes. PrepareData stores each HTML tag's value
 * under a generated placeholder string and puts that placeholder in its place, so the ordinary
 * text replacement writes only the placeholder into the document. PostProcess then searches the
 * body, headers and footers for each placeholder and converts the stored HTML with the
 * HtmlToOpenXml converter. It splices the result in as runs in place of the placeholder run, or as
 * block elements in place of its whole paragraph. When images were registered it runs the image
 * processor, and it then saves the document.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using zenririx.SPApps.Common.ServerActions;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Image;
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.HTML
{
    /// <summary>
    /// Holds one HTML value and whether it goes inline into the placeholder's paragraph or replaces
    /// that paragraph.
    /// </summary>
    public class HTMLData
    {
        public string Content { get; set; }
        public bool Inline { get; set; }
    }

    public class HTMLProcessor : BaseProcessor
    {
        /// <summary>
        /// Maps each placeholder string to its HTML. PrepareData fills it, PostProcess reads it,
        /// and its count decides CanPostProcess.
        /// </summary>
        private Dictionary<string, HTMLData> _htmlPlaceholdersCreated = new Dictionary<string, HTMLData>();

        /// <summary>
        /// PostProcess runs the image processor only when this holds entries.
        /// </summary>
        public Dictionary<string, ImageData> _imagePlaceholdersCreated = new Dictionary<string, ImageData>();
        private static string PlaceholderPrefix = "{HTML"; //Garante um texto unico para evitar colidir com textos do docx
        /// <summary>
        /// Incremented for every placeholder and never reset, so keys stay unique across calls on
        /// the same instance, nested calls included.
        /// </summary>
        private int _placeholderCounter = 0;
        private ImageProcessor _imageProcessor;

        public HTMLProcessor(ImageProcessor imageProcessor) : base(SupportedTags.Html)
        {
            _imageProcessor = imageProcessor;  
        }


        public override DocXEvaluationResultMapping PrepareData(DocXEvaluationResultMapping data)
        {
            // The list is copied so the returned mapping has its own list of results.
            var copy = new DocXEvaluationResultMapping
            {
                EvaluatedResults = new List<DocxEvaluatedResults>(data.EvaluatedResults)
            };

            var tagName = GetTagNameString();
            for (var i = 0; i < data.EvaluatedResults.Count; i++)
            {
                var item = data.EvaluatedResults[i];

                if (item.Tag.StartsWith(tagName, StringComparison.OrdinalIgnoreCase))
                {
                    //Cria um texto para receber o codigo HTML
                    var placeHolderText = $"{{{PlaceholderPrefix}_{++_placeholderCounter}}}";
                    var htmlData = new HTMLData();

                    //Rebe o texto com codigo HTML a ser convertido
                    var value = item.TagValue;
                    // A value can be one of three shapes. It can be a string of HTML, or a list of
                    // key-value pairs whose lowercased keys name the content ("value" also works)
                    // and the inline flag. It can also be a positional list holding the content
                    // and then an optional inline flag. An inline text that bool.TryParse rejects
                    // leaves Inline false.
                    if (value is string streamCode) 
                    {
                        htmlData.Content = streamCode;
                    }
                    else if (value is IList<object> values)
                    {
                        if (values.Count > 0)
                        {
                            if (values[0] is KeyValuePair<string, object>)
                            {
                                foreach (KeyValuePair<string, object> kvp in values)
                                {
                                    string key = kvp.Key.ToLower();
                                    if (key == SupportedTags.Html_Content.GetStringValue() || key == "value")
                                    {
                                        htmlData.Content = kvp.Value?.ToString() ?? string.Empty;
                                    }
                                    else if (key == SupportedTags.Html_Inline.GetStringValue())
                                    {
                                        bool inlineValue;
                                        if (bool.TryParse(kvp.Value?.ToString(), out inlineValue))
                                        {
                                            htmlData.Inline = inlineValue;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                htmlData.Content = values[0]?.ToString() ?? string.Empty;
                                if (values.Count > 1)
                                {
                                    bool inlineValue;
                                    if (bool.TryParse(values[1]?.ToString(), out inlineValue))
                                    {
                                        htmlData.Inline = inlineValue;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty list, or a value of any other type, is skipped, so the tag
                            // keeps its original value and gets no placeholder.
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    // Empty content becomes an empty div so the placeholder is still swapped out
                    // in PostProcess, which skips empty HTML.
                    if (string.IsNullOrEmpty(htmlData.Content))
                    {
                        htmlData.Content = "<div></div>";
                    }

                    // For the first HTML tag the key is "{{HTML_1}": an opening brace, the prefix,
                    // an underscore, the counter and a closing brace.
                    _htmlPlaceholdersCreated[placeHolderText] = htmlData;
                    copy.EvaluatedResults[i].TagValue = placeHolderText;

                    //Apenas para garantir que as tags no formato additional possam ser substituídas em cada bloco
                    if (item.Tag.StartsWith(SupportedTags.Additional.GetStringValue(), StringComparison.OrdinalIgnoreCase))
                    {
                        item.Tag = item.Tag.Replace(SupportedTags.Additional.GetStringValue(), string.Empty);
                    }
                }
                else
                {
                    // Nested mappings inside list values go through the same preparation, which
                    // registers their HTML placeholders in this instance.
                    if (item.TagValue is List<object> lst)
                    {
                        foreach (var obj in lst)
                        {
                            if (obj is DocXEvaluationResultMapping map)
                            {
                                PrepareData(map);
                            }
                        }
                    }
                }
            }

            return copy;
        }

        public override bool CanPostProcess()
        {
            return _htmlPlaceholdersCreated.Count > 0;
        }

        public override void PostProcess(ExecutionContext executionContext, WordprocessingDocument wordprocessingDocument)
        {
            if (_htmlPlaceholdersCreated.Count == 0) return;

            var mainPart = wordprocessingDocument.MainDocumentPart;
            ProcessElementsHtml(mainPart.Document.Body, mainPart, executionContext);

            foreach (var part in mainPart.HeaderParts)
                ProcessElementsHtml(part.Header, mainPart, executionContext);
            foreach (var part in mainPart.FooterParts)
                ProcessElementsHtml(part.Footer, mainPart, executionContext);

            if (_imageProcessor != null && _imagePlaceholdersCreated.Count > 0)
                _imageProcessor.PostProcess(executionContext, wordprocessingDocument);

            wordprocessingDocument.Save();
        }

        private void ProcessElementsHtml(OpenXmlElement element, MainDocumentPart mainPart, ExecutionContext executionContext)
        {
            foreach (var keyVal in _htmlPlaceholdersCreated)
            {
                var placeholderKey = keyVal.Key;
                // Only the run GetRunByPattern returns for the placeholder is replaced; a
                // placeholder missing from this element is skipped.
                var runWithText = DocXUtility.GetRunByPattern(element, placeholderKey);

                if (runWithText == null) continue;

                var htmlData = keyVal.Value;
                // The content is HTML-decoded, and the newline marker is turned back into "\n"
                // before parsing.
                var htmlContent = HtmlToOpenXml.HttpUtility.HtmlDecode(htmlData.Content).Replace(Delimiters.DelimiterNewLine, "\n");
                
                if (string.IsNullOrEmpty(htmlContent)) continue;

                // A new converter is made for each placeholder and is given the image processor
                // and this instance.
                var htmlToOpenXml = new HtmlToOpenXml.HtmlConverter(mainPart, _imageProcessor, this, executionContext);
                var elements = htmlToOpenXml.Parse(htmlContent);

                if (htmlData.Inline)
                {
                    // Only the runs that are direct children of the parsed top-level elements are
                    // cloned and placed before the placeholder run; any other parsed content is
                    // dropped. The placeholder run is removed even when no run was found.
                    var runsToReplace = elements.SelectMany(e => e.Elements<Run>()).Select(r => (Run)r.CloneNode(true)).ToList();
                    if (runsToReplace.Count > 0)
                    {
                        foreach (var item in runsToReplace)
                        {
                            runWithText.InsertBeforeSelf(item);
                        }
                    }
                    runWithText.Remove();
                }
                else
                {
                    // The parsed elements replace the whole paragraph holding the placeholder,
                    // along with any other content in it. Without a paragraph ancestor, the
                    // placeholder is left in place.
                    var paragraph = runWithText.Ancestors<Paragraph>().FirstOrDefault();
                    if (paragraph != null)
                    {
                        foreach (var item in elements)
                        {
                            paragraph.InsertBeforeSelf(item.CloneNode(true));
                        }
                        paragraph.Remove();
                    }
                }
            }
        }
    }
}
