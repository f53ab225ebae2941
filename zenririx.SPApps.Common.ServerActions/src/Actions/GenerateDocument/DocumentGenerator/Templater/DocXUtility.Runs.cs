using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater
{
    // Written from the callers (the templater and the tag processors): the run lookups the other half of
    // DocXUtility uses.
    public partial class DocXUtility
    {
        /// <summary>
        /// The first run under the element (or the element itself) whose text holds the pattern: either its exact
        /// text (end tags, the HTML placeholders, link tag names) or a match of it as a regular expression (the tag
        /// patterns of Delimiters, the image placeholders). Null when no run holds it.
        /// </summary>
        public static Run GetRunByPattern(OpenXmlElement element, string pattern)
        {
            if (element == null || string.IsNullOrEmpty(pattern))
            {
                return null;
            }
            Regex regex = null;
            try
            {
                regex = new Regex(pattern);
            }
            catch (ArgumentException)
            {
                // Not a regular expression (e.g. "{{\if1}}"): only its exact text is looked for.
            }
            IEnumerable<Run> runs = element is Run run ? new[] { run } : element.Descendants<Run>();
            foreach (Run candidate in runs)
            {
                string text = candidate.InnerText;
                if (text.Contains(pattern) || (regex != null && regex.IsMatch(text)))
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Every run of the document parts that can hold placeholders (GetAllRootElements). A placeholder that Word
        /// split over several runs of one paragraph is first joined into the run it starts in (that run's
        /// formatting is kept, the emptied runs are removed), so each placeholder sits inside one run's text.
        /// </summary>
        public static List<Run> GetAllRunsToProcess(WordprocessingDocument wordprocessingDocument)
        {
            List<OpenXmlElement> roots = GetAllRootElements(wordprocessingDocument);
            foreach (Paragraph paragraph in roots.SelectMany(r => r.Descendants<Paragraph>()).ToList())
            {
                JoinSplitPlaceholders(paragraph);
            }
            return roots.SelectMany(r => r.Descendants<Run>()).ToList();
        }

        private static void JoinSplitPlaceholders(Paragraph paragraph)
        {
            List<Run> runs = paragraph.Elements<Run>().ToList();
            for (int i = 0; i < runs.Count; i++)
            {
                string text = runs[i].InnerText;
                // Joins the following runs while the run has more start than end delimiters.
                int j = i + 1;
                while (Balance(text) > 0 && j < runs.Count)
                {
                    text += runs[j].InnerText;
                    j++;
                }
                if (j > i + 1 && Balance(text) == 0)
                {
                    runs[i].RemoveAllChildren<Text>();
                    runs[i].AppendChild(new Text(text) { Space = SpaceProcessingModeValues.Preserve });
                    for (int k = i + 1; k < j; k++)
                    {
                        runs[k].Remove();
                    }
                    i = j - 1;
                }
            }
        }

        private static int Balance(string text)
        {
            return Regex.Matches(text, Regex.Escape(Delimiters.StartDelimiter)).Count - Regex.Matches(text, Regex.Escape(Delimiters.EndDelimiter)).Count;
        }
    }
}
