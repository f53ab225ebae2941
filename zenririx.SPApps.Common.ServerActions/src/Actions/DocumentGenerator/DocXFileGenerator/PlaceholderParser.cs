/*
 * Cleans placeholder tags and feeds them into one TagsBuilder owned by the parser. GetParserData
 * then returns the structure built from every tag passed to Process on this instance.
 */
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace zenririx.SPApps.Common.ServerActions.Actions.DocumentGenerator.DocXFileGenerator
{
    public class PlaceholderParser
    {
        /// <summary>
        /// The builder is created once per parser and never replaced, so every processed tag
        /// accumulates in the same builder.
        /// </summary>
        private readonly TagsBuilder _tagsBuilder;

        public PlaceholderParser()
        {
            _tagsBuilder = new();
        }

        private TagsBuilder GetDataBuilder() => _tagsBuilder;

        public List<ScopeData> GetParserData() => GetDataBuilder().GetDataStructure();

        public string Process(string tag) => HandleTag(tag);

        private string HandleTag(string tag)
        {
            // Surrounding whitespace is trimmed before the literal "&#36;" sequence is stripped,
            // and only the cleaned tag reaches the tags builder.
            tag = tag.Trim();
            tag = RemoveHiddenSymbols(tag);
            return GetDataBuilder().Add(tag);
        }

        /// <summary>
        /// The pattern has no regex metacharacters, so every literal occurrence is removed:
        /// "a&amp;#36;b" becomes "ab". A null tag fails at Trim and never reaches this method.
        /// </summary>
        protected string RemoveHiddenSymbols(string tag)
        {
            tag = Regex.Replace(tag, "&#36;", string.Empty);
            return tag;
        }
    }
}
