using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Loop
{
    /// <summary>
    /// Loop tag processor.
    /// </summary>
    public class LoopProcessor : BaseProcessor
    {
        /// <summary>
        /// Shared manager used to process each repeated copy with that item's values.
        /// </summary>
        private readonly ProcessorsManager processors;

        public LoopProcessor(ProcessorsManager processorsManager) : base(SupportedTags.Loop)
        {
            processors = processorsManager;
        }

        /// <summary>
        /// Processes the specified tag.
        /// </summary>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="data">The data.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="Exception">
        /// The loop start and end tags are not on the same level
        /// or
        /// they have no common ancestor
        /// or
        /// the loop end tag was not found.
        /// </exception>
        public override void Process(string tagName, ContainerData data, object value)
        {
            // Start tag run found by the manager; the end tag is searched for from the start tag's
            // parent.
            Run tagStartContainer = data.Container;
            Run tagEndContainer;
            OpenXmlElement commonParent;
            List<OpenXmlElement> elementsBetween;
            OpenXmlElement elementAfter;
            List<object> values;
            OpenXmlElement lastElementClone = null;
            OpenXmlElement itemsParent;

            OpenXmlElement tagStartParent = data.Parent;
            string fullStartTagName = Delimiters.StartDelimiter + Delimiters.TagStartDelimiter + tagName + Delimiters.EndDelimiter;
            string fullEndTagName = Delimiters.StartDelimiter + Delimiters.TagEndDelimiter + tagName + Delimiters.EndDelimiter;

            tagEndContainer = GetTagEndContainer(tagStartParent, tagName);
            if (tagEndContainer != null)
            {
                // Remove start and end tags.
                string tagStartText = tagStartContainer.InnerText.Replace(fullStartTagName, string.Empty);
                // Placeholders are stripped before cloning so the repeated copies carry no loop
                // tags.
                this.ReplaceText(tagStartContainer, tagStartText);
                string tagEndText = tagEndContainer.InnerText.Replace(fullEndTagName, string.Empty);
                this.ReplaceText(tagEndContainer, tagEndText);

                commonParent = DocXUtility.FindCommonParent(tagStartContainer, tagEndContainer);
                if (commonParent != null)
                {
                    // Start and end containers must be the same element type for the region to be
                    // repeated.
                    if (tagStartContainer.GetType().Name == tagEndContainer.GetType().Name)
                    {
                        values = (List<object>)value;
                        bool rowsExist = values.Count > 0;

                        elementsBetween = new List<OpenXmlElement>();
                        elementAfter = null;
                        itemsParent = commonParent;
                        // When both tags share one table row, the whole row is the repeated unit
                        // and new rows are inserted into the table.
                        if (commonParent is TableRow)
                        {
                            // Contained rows.
                            // Remove loop functionality from the table in another method that will add other rows if needed later.
                            elementsBetween.Add(commonParent);
                            itemsParent = commonParent.Parent;
                        }
                        else
                        {
                            // Contained other elements then table rows.
                            List<OpenXmlElement> elementsToRemove = DocXUtility.FindRootElementsBetween(commonParent, tagStartContainer, tagEndContainer).ToList();
                            elementsBetween.AddRange(elementsToRemove);

                            // If tag placeholders are in separate elements save the left parts.
                            if (tagEndContainer.Parent != tagStartContainer.Parent)
                            {
                                OpenXmlElement lastElement = elementsBetween.LastOrDefault();
                                // The last element is rebuilt from the leftovers, and its
                                // untouched clone is kept for use as the final copy.
                                if (rowsExist && lastElement != null)
                                {
                                    // Clone this element to use it for adding leftovers.
                                    lastElementClone = lastElement.CloneNode(true);

                                    List<OpenXmlElement> leftOverElements = DocXUtility.FindElementsAfter(tagStartContainer);
                                    List<OpenXmlElement> previousElementLeftovers = DocXUtility.FindElementsBefore(tagEndContainer);
                                    previousElementLeftovers.AddRange(leftOverElements);

                                    lastElement.RemoveAllChildren<Run>();
                                    foreach (OpenXmlElement item in previousElementLeftovers)
                                    {
                                        lastElement.AppendChild(item.CloneNode(true));
                                    }
                                }
                                else
                                {
                                    // Nothing will be removed, so there is no need for leftover elements as everything is preserved by adding new content after.
                                    List<OpenXmlElement> leftOverElements = DocXUtility.FindElementsAfter(tagStartContainer);
                                    elementsBetween.AddRange(leftOverElements);

                                    foreach (OpenXmlElement item in DocXUtility.FindElementsAfter(tagEndContainer))
                                    {
                                        tagStartContainer.Parent.AppendChild(item.CloneNode(true));
                                    }
                                }
                            }
                        }

                        // Runs even for an empty list so the region's text can be blanked.
                        ProcessValues(itemsParent, values, elementsBetween, lastElementClone);
                    }
                    else
                    {
                        throw (new Exception("Wrong structure of tag. '" + Delimiters.StartDelimiter + Delimiters.TagStartDelimiter + tagName + Delimiters.EndDelimiter + "' and '"
                            + Delimiters.StartDelimiter + Delimiters.TagEndDelimiter + tagName + Delimiters.EndDelimiter + "' must be on the same level."));
                    }
                }
                else
                {
                    throw (new Exception("There are no common ancestors between '" + Delimiters.StartDelimiter + Delimiters.TagStartDelimiter + tagName + Delimiters.EndDelimiter + "' tag." +
                            " and '" + Delimiters.StartDelimiter + Delimiters.TagEndDelimiter + tagName + Delimiters.EndDelimiter + "'."));
                }
            }
            else
            {
                throw (new Exception($"Loop end tag {Delimiters.StartDelimiter + Delimiters.TagEndDelimiter + tagName + Delimiters.EndDelimiter} not found."));
            }
        }
        private void ProcessValues(OpenXmlElement parent, List<object> values, List<OpenXmlElement> childrenToProcess, OpenXmlElement lastElementClone)
        {
            // An empty list keeps the template elements but clears all their text, so no
            // placeholders remain.
            if (values.Count > 0)
            {
                // Keep pristine copies of the children to repeat them for each value.
                List<OpenXmlElement> templateChildren = new List<OpenXmlElement>();
                // Clones are taken before the first item is filled, because filling modifies
                // childrenToProcess in place.
                childrenToProcess.ForEach(item => templateChildren.Add(item.CloneNode(true)));

                // Create children with appropriate values.
                OpenXmlElement lastChild = childrenToProcess.LastOrDefault();
                // Item 0 fills the original elements; each later item first inserts fresh clones
                // after the last inserted element, keeping item order.
                for (int i = 0; i < values.Count; i++)
                {
                    // Add next child and all it's siblings after last child is added.
                    if (i > 0)
                    {
                        // Update last element with a correct version (the last).
                        if (lastElementClone != null && i == values.Count - 1)
                        {
                            templateChildren[templateChildren.Count - 1] = lastElementClone;
                        }
                        foreach (OpenXmlElement item in templateChildren)
                        {
                            lastChild = lastChild.InsertAfterSelf(item.CloneNode(true));
                        }
                    }
                    // The whole parent is searched each time; the manager replaces the first match
                    // of each tag, which is the copy not yet filled.
                    processors.Process(new List<OpenXmlElement>() { parent }, (DocXEvaluationResultMapping)values[i]);
                }
            }
            else
            {
                // Keep the elements but disable the functionality
                childrenToProcess.ForEach(row => row.Descendants<Text>().ToList().ForEach(text => text.Text = ""));
            }
        }
    }
}
