/*
 * Base class for tag processors. It matches tags by a case-insensitive name prefix and, in
 * Process, swaps a delimited tag inside a run for the value turned into text, with the newline
 * marker becoming a Word line break. PrepareData, CanPostProcess and PostProcess do nothing here,
 * so a subclass can rewrite values before replacement and work on the whole document afterwards.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using zenririx.SPApps.Common.ServerUtilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.Processors
{
    public abstract class BaseProcessor : IProcessor
    {
        public BaseProcessor(SupportedTags name)
        {
            Name = name;
        }

        #region Protected Properties

        protected SupportedTags Name { get; set; }

        #endregion

        #region Public Methods

        public virtual DocXEvaluationResultMapping PrepareData(DocXEvaluationResultMapping data)
        {
            return data;
        }

        public bool CanProcess(string tag)
        {
            string tagName = GetTagNameString();
            // Because this is a prefix match, a tag that adds a suffix to this processor's name is
            // also accepted.
            return tag.StartsWith(tagName, StringComparison.OrdinalIgnoreCase);
        }

        public virtual void Process(string tagName, ContainerData data, object value)
        {
            Run container = data.Container;
            string stringValue = GetValueToSet(value);
            string tag = Delimiters.StartDelimiter + tagName + Delimiters.EndDelimiter;
            // Result is the run's whole InnerText with every copy of the tag replaced; it serves
            // both as the check below and as the fallback text.
            var result = container.InnerText.Replace(tag, stringValue);
            // When the tag sits within one Text, that Text is replaced where it stands, so tabs and
            // breaks between the run's texts keep their position.
            List<Text> texts = container.Elements<Text>().ToList();
            if (string.Concat(texts.Select(t => t.Text.Replace(tag, stringValue))) == result)
            {
                foreach (Text text in texts.Where(t => t.Text.Contains(tag)))
                {
                    GetTextToSet(text.Text.Replace(tag, stringValue)).ForEach(e => text.InsertBeforeSelf(e));
                    text.Remove();
                }
                return;
            }
            // Reached when the tag is split across several Text elements. Every Text of the run is
            // removed and the full result is appended at the end of the run.
            ReplaceText(container, result);
        }

        public virtual bool CanPostProcess()
        {
            return false;
        }

        public virtual void PostProcess(ExecutionContext executionContext, WordprocessingDocument wordprocessingDocument)
        {
            return;
        }

        #endregion

        #region Protected Methods

        protected Run GetTagEndContainer(OpenXmlElement parent, string tagName)
        {
            return DocXUtility.GetRunByPattern(parent, Delimiters.GetEndTagPattern(tagName));
        }

        protected string GetTagNameString()
        {
            return Name.GetStringValue();
        }

        protected object GetValueToSet(string tagName, DocXEvaluationResultMapping values)
        {
            // The first result whose tag matches case-insensitively wins; null when none matches.
            var valueResult = values.EvaluatedResults.FirstOrDefault(x => x.Tag.Equals(tagName, StringComparison.OrdinalIgnoreCase));
            if (valueResult == null)
            {
                return null;
            }
            return valueResult.TagValue;
        }

        /// <summary>
        /// Each newline marker becomes a Break between Text elements, and Preserve keeps leading
        /// and trailing spaces. For "a", marker, "b" this yields Text "a", Break, Text "b"; an
        /// empty string yields one empty Text.
        /// </summary>
        protected List<OpenXmlElement> GetTextToSet(string value)
        {
            var elements = new List<OpenXmlElement>();
            var lines = value.Split(new string[] { Delimiters.DelimiterNewLine }, StringSplitOptions.None);
            for (var i = 0; i < lines.Length; i++)
            {
                elements.Add(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
                if (i < lines.Length - 1)
                    elements.Add(new Break());
            }
            return elements;
        }

        protected void ReplaceText(Run container, string newText)
        {
            var newValues = GetTextToSet(newText);
            container.RemoveAllChildren<Text>();
            container.Append(newValues);
        }

        protected string GetValueToSet(object value)
        {
            // Strings are tested before IEnumerable because a string is itself an enumerable of
            // chars and would otherwise be split into one line per character.
            if (value is string)
            {
                return value?.ToString();
            }
            else if (value is IEnumerable)
            {
                var valueList = new List<string>();
                IEnumerator enumerator = ((IEnumerable)value).GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    valueList.Add(current?.ToString());
                }
                // Items are joined with the newline marker, so a list of 1, null and 2 gives three
                // lines with an empty middle one.
                return string.Join(Delimiters.DelimiterNewLine, valueList.ToArray());
            }
            else
            {
                // A null value ends here and returns null.
                return value?.ToString();
            }
        }

        #endregion
    }
}
