/*
 * Turns link tags into real Word hyperlinks in two passes that share the `hyperlinks` dictionary
 * and counter on one instance, so `PrepareData` must run before `PostProcess`. `PrepareData`
 * replaces each link tag's value with a generated placeholder wrapped in delimiters and records
 * the link's URL and text under that id, recursing into loop rows. `PostProcess` later finds those
 * placeholders in the body, headers and footers, registers a hyperlink relationship in the owning
 * part and swaps the placeholder text for a styled hyperlink.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors.Link
{
    /// <summary>
    /// Hyper link processing logic.
    /// </summary>
    public class LinkProcessor : BaseProcessor
    {
        /// <summary>
        /// Pre-incremented before use, so the first id is the prefix followed by 1, then 2, and so
        /// on; it keeps keys unique across recursive calls, which matters because `Dictionary.Add`
        /// throws on a duplicate key.
        /// </summary>
        private int hyperlinkCounter = 0;
        private static string uniquePrefix = "SKYBOWHL";
        private static string linkStyleName = "skybowlink";
        /// <summary>
        /// Initializes a new instance of the <see cref="LinkProcessor"/> class.
        /// </summary>
        public LinkProcessor() : base(SupportedTags.Link)
        {
        }

        /// <summary>
        /// The hyperlinks dictionary that stores the each hyper link detail.
        /// </summary>
        private Dictionary<string, LinkData> hyperlinks = new Dictionary<string, LinkData>();
        #region Public Methods
        /// <summary>
        /// Prepares the data added as the temporary result data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public override DocXEvaluationResultMapping PrepareData(DocXEvaluationResultMapping data)
        {
            // The results list is copied so the returned mapping has its own list whose index i
            // lines up with `data.EvaluatedResults[i]`.
            DocXEvaluationResultMapping modifiedValues = new DocXEvaluationResultMapping()
            {
                EvaluatedResults = new List<DocxEvaluatedResults>(data.EvaluatedResults)
            };

            for (int i = 0; i < data.EvaluatedResults.Count(); i++)
            {
                DocxEvaluatedResults item = data.EvaluatedResults[i];
                // Tags match by case-insensitive prefix, so any tag whose name begins with the
                // link tag name is handled here.
                if (item.Tag.StartsWith(GetTagNameString(), StringComparison.OrdinalIgnoreCase))
                {
                    string uniqueId = string.Format("{0}{1}", uniquePrefix, ++hyperlinkCounter);
                    LinkData hyperLinkdata = new LinkData();
                    // The value must be a `List<object>` whose elements are all
                    // `KeyValuePair<string, object>`, otherwise the casts throw; keys other than
                    // Url and Text are ignored, and a null value leaves that property null.
                    foreach (KeyValuePair<string, object> hyperLinkItem in (List<object>)item.TagValue)
                    {
                        switch (hyperLinkItem.Key)
                        {
                            case "Url":
                                hyperLinkdata.Url = hyperLinkItem.Value?.ToString();
                                break;
                            case "Text":
                                hyperLinkdata.Text = hyperLinkItem.Value?.ToString();
                                break;
                        }
                    }
                    hyperlinks.Add(uniqueId, hyperLinkdata);
                    // This placeholder is what ends up in the document text and is what
                    // `ProcessElement` later searches for by the same key.
                    modifiedValues.EvaluatedResults[i].TagValue = string.Concat(Delimiters.StartDelimiter, uniqueId, Delimiters.EndDelimiter);
                }
                else if (item.TagValue is List<object>)
                {
                    // for loop
                    foreach (object rowItem in ((List<object>)item.TagValue))
                    {
                        // Loop rows are walked recursively so links inside them are registered in
                        // the same dictionary with ids from the same counter.
                        if (rowItem is DocXEvaluationResultMapping)
                        {
                            //process for each row
                            PrepareData(rowItem as DocXEvaluationResultMapping);
                        }
                    }
                }
            }

            return modifiedValues;
        }
        /// <summary>
        /// Determines whether this processor needs post processing.
        /// </summary>
        /// <returns>Always true.</returns>
        public override bool CanPostProcess()
        {
            // Returning true puts this processor in the manager's post-process list; whether any
            // work happens depends on the dictionary count.
            return true;
        }
        /// <summary>
        /// This is the post process function it creates new styling element and add the hyperlink relation ship into the main part.
        /// </summary>
        /// <param name="wordprocessingDocument">The wordprocessing document.</param>
        public override void PostProcess(ExecutionContext executionContext, WordprocessingDocument wordprocessingDocument)
        {
            // With no recorded links, styles and parts are left untouched and the document is not
            // saved.
            if (hyperlinks.Count > 0)
            {
                StyleDefinitionsPart styleDefinitionsPart = wordprocessingDocument.MainDocumentPart.StyleDefinitionsPart;
                MainDocumentPart mainPart = wordprocessingDocument.MainDocumentPart;

                // Headers and footers are handled separately because a hyperlink relationship
                // belongs to the part whose XML contains the link, and its id is only valid within
                // that part.
                this.ProcessElement(mainPart.Document.Body, styleDefinitionsPart, mainPart);

                foreach (HeaderPart headerPart in mainPart.HeaderParts)
                {
                    ProcessElement(headerPart.Header, styleDefinitionsPart, headerPart);
                }

                foreach (FooterPart footerPart in mainPart.FooterParts)
                {
                    ProcessElement(footerPart.Footer, styleDefinitionsPart, footerPart);
                }

                wordprocessingDocument.Save();
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// For each recorded link, only the run that `DocXUtility` returns for its placeholder in
        /// this element is replaced.
        /// </summary>
        private void ProcessElement<T>(OpenXmlElement element, StyleDefinitionsPart styleDefinitionsPart, T part) where T : OpenXmlPartContainer
        {
            foreach (KeyValuePair<string, LinkData> item in hyperlinks)
            {
                string tagName = string.Concat(Delimiters.StartDelimiter, item.Key, Delimiters.EndDelimiter);
                Run originalRun = DocXUtility.GetRunByPattern(element, tagName);
                if (originalRun != null)
                {
                    LinkData hyperLink = item.Value;
                    string url = string.Empty;
                    string hyperLinkText = string.Empty;
                    // A string URL takes its display text from the separately stored Text; a
                    // SharePoint `FieldUrlValue` supplies both URL and description itself, and the
                    // stored Text is not used.
                    if (hyperLink.Url != null && hyperLink.Url is string)
                    {
                        url = hyperLink.Url.ToString();
                        hyperLinkText = hyperLink.Text;
                    }
                    else if (hyperLink.Url != null && hyperLink.Url is FieldUrlValue)
                    {
                        url = ((FieldUrlValue)hyperLink.Url).Url;
                        hyperLinkText = ((FieldUrlValue)hyperLink.Url).Description;
                    }
                    // Example: a link with a URL and no text displays the URL itself as its text.
                    if (string.IsNullOrEmpty(hyperLinkText))
                    {
                        hyperLinkText = url;
                    }
                    // A URL that `Uri.TryCreate` rejects throws, which stops post-processing for
                    // the remaining links and parts and leaves the document unsaved.
                    if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out Uri uri))
                    {
                        // The style is checked per link, but after the first call it already
                        // exists and is not added again.
                        this.EnsureStyleExists(styleDefinitionsPart);

                        // The relationship is marked external, and its generated id is what the
                        // `Hyperlink` element below references.
                        HyperlinkRelationship hyperlinkRelationship = part.AddHyperlinkRelationship(uri, true);

                        RunProperties runProperties = new RunProperties(
                            new RunStyle() { Val = linkStyleName },
                            new Rsid() { Val = "00783D6A" }
                            );

                        // Cloning the template run's properties keeps its font and size while
                        // forcing the link style; without existing properties only the style and
                        // rsid are set.
                        if (originalRun.RunProperties != null)
                        {
                            runProperties = (RunProperties)originalRun.RunProperties.CloneNode(true);
                            runProperties.RunStyle = new RunStyle() { Val = linkStyleName };
                        }

                        Hyperlink hyperlink = new Hyperlink(new Run(new BookmarkStart() { Id = "1212131", Name = "skybowbm" }, new BookmarkEnd() { Id = "1212131" }, runProperties, new Text(hyperLinkText)))
                        {
                            History = OnOffValue.FromBoolean(true),
                            Id = hyperlinkRelationship.Id
                        };

                        //Actual function to append the hyperlink
                        originalRun.RemoveAllChildren<Text>();
                        // Removing the `Text` children deletes the placeholder; the hyperlink is
                        // then nested inside the original run.
                        originalRun.AppendChild(hyperlink);
                    }
                    else
                        throw new Exception("This url couldn't resolve:" + url);
                }
            }
        }
        /// <summary>
        /// Adds a character style based on `DefaultParagraphFont` with single underline and the
        /// hyperlink theme colour only when no style with that id exists, then saves the styles
        /// part. The part must already have a `Styles` element.
        /// </summary>
        private void EnsureStyleExists(StyleDefinitionsPart styleDefinitionsPart)
        {
            if (!styleDefinitionsPart.Styles.Descendants<Style>().Any(x => x.StyleId == linkStyleName))
            {
                Style styleEle = new Style()
                {
                    Type = StyleValues.Character,
                    StyleId = linkStyleName,
                    StyleName = new StyleName() { Val = linkStyleName },
                    BasedOn = new BasedOn() { Val = "DefaultParagraphFont" },
                    UIPriority = new UIPriority() { Val = 99 },
                    UnhideWhenUsed = new UnhideWhenUsed() { Val = new EnumValue<OnOffOnlyValues>() },
                    Rsid = new Rsid() { Val = "00783D6A" },
                    StyleRunProperties = new StyleRunProperties(
                        new Color()
                        {
                            Val = "0563C1",
                            ThemeColor = ThemeColorValues.Hyperlink
                        },
                        new Underline()
                        { Val = UnderlineValues.Single }
                        )
                };

                styleDefinitionsPart.Styles.Append(styleEle);
                styleDefinitionsPart.Styles.Save();
            }
        }
        #endregion
    }
}
