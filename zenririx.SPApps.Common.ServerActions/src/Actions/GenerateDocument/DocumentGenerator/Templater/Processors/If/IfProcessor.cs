/*
 * Handles an if tag in a DOCX template. It finds the matching end run through the base class, then
 * decides on the bound value. When that value parses as true, it strips the tag text and keeps the
 * enclosed content. Otherwise it trims both runs to the text outside the tags and removes the
 * elements DocXUtility reports for the span. It throws if the tag is not closed or the two runs
 * have no common parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.If
{
    public class IfProcessor : BaseProcessor
    {
        // Constructor
        public IfProcessor()
            : base(SupportedTags.If)
        {
        }

        // Process the tag with the data
        public override void Process(string tagName, ContainerData data, object value)
        {

            Run startContainer = data.Container;
            Run endContainer;

            OpenXmlElement parent = data.Parent;

            // The literal tag text, built from the shared delimiters, is what gets searched for
            // inside each run's text.
            string startTag = Delimiters.StartDelimiter + Delimiters.TagStartDelimiter + tagName + Delimiters.EndDelimiter;
            string endTag = Delimiters.StartDelimiter + Delimiters.TagEndDelimiter + tagName + Delimiters.EndDelimiter;

            // A null result means the tag was never closed, which leads to the exception at the
            // end of the method.
            endContainer = GetTagEndContainer(parent, tagName);

            if (endContainer != null)
            {
                bool isTrue = false;
                // Only a string that bool.TryParse accepts as true, such as "true" or "True",
                // keeps the content. Null, "yes", 1 or any unparsable value leaves isTrue false.
                bool.TryParse(value != null ? value.ToString() : null, out isTrue);

                if (isTrue)
                {
                    // Replace removes every occurrence of the start tag in the run, not just the
                    // first.
                    string startInnerText = startContainer.InnerText.Replace(startTag, string.Empty);
                    this.ReplaceText(startContainer, startInnerText);

                    string endInnerText = endContainer.InnerText.Replace(endTag, string.Empty);
                    this.ReplaceText(endContainer, endInnerText);
                    return;
                }

                // Copy from start container to start of if tag
                int startIndex = startContainer.InnerText.IndexOf(startTag); // drop start tag
                if (startIndex != -1)
                {
                    // For a run reading "A<start>B", remaining is "<start>B" and the run is
                    // rewritten to "A".
                    string remaining = startContainer.InnerText.Substring(startIndex);
                    string startInnerText = startContainer.InnerText.Replace(remaining, string.Empty); // Copy all befor if tag
                    this.ReplaceText(startContainer, startInnerText);
                }
                // Copy from end of if tag to end container
                int endIndex = endContainer.InnerText.LastIndexOf(endTag);
                if (endIndex != -1)
                {
                    // For a run reading "B<end>C", used is "B<end>" and the run is rewritten to
                    // "C".
                    string used = endContainer.InnerText.Substring(0, endIndex + endTag.Length);
                    string fin = endContainer.InnerText.Replace(used, string.Empty); // Remove if tag
                    this.ReplaceText(endContainer, fin);
                }

                List<OpenXmlElement> elementsToRemove = new List<OpenXmlElement>();

                OpenXmlElement commonParent = DocXUtility.FindCommonParent(startContainer, endContainer);

                if (commonParent != null)
                {
                    // If the common parent is a table row than,we will need to remove full row
                    if (commonParent is TableRow)
                    {
                        // The whole row goes, including any text kept outside the tags in its
                        // cells.
                        elementsToRemove.Add(commonParent);
                    }
                    else
                    {
                        List<OpenXmlElement> removeList = DocXUtility.FindRootElementsBetween(commonParent, startContainer, endContainer);
                        elementsToRemove.AddRange(removeList);

                        // We have an issue we tag in a different paragraphs
                        // We need to copy missing paragraphes and remove existing
                        if (endContainer.Parent != startContainer.Parent)
                        {
                            // When the tags sit in different parents, what follows the start run
                            // is dropped. Clones of what follows the end run are then appended
                            // after it, so the end paragraph's trailing content survives.
                            List<OpenXmlElement> missingLines = DocXUtility.FindElementsAfter(startContainer);
                            elementsToRemove.AddRange(missingLines);

                            foreach (OpenXmlElement table in DocXUtility.FindElementsAfter(endContainer))
                            {
                                startContainer.Parent.AppendChild(table.CloneNode(true));
                            }
                        }
                    }

                    // Removal is deferred until every element is collected and cloned, so nothing
                    // is detached while it is still being read.
                    elementsToRemove.ForEach(x => x.Remove());

                    return;
                }
                // Reached only when FindCommonParent returns null.
                throw new Exception("ERROR : You cannot have an " + Delimiters.StartDelimiter + "if:tagname" + Delimiters.EndDelimiter + " start tag into a different content control than " + Delimiters.StartDelimiter + "\\if:tagname" + Delimiters.EndDelimiter + " in a DOCX template.");
            }
            throw new Exception("ERROR : You must close if tag with " + Delimiters.StartDelimiter + "\\if:tagname" + Delimiters.EndDelimiter + " end tag in a DOCX template.");
        }
    }
}
