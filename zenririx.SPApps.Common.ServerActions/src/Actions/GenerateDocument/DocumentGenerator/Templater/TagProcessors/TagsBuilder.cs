/*
 * Builds a tree of tag data from a template's tags, which are fed one at a time to Add. Each tag
 * goes to the first processor that accepts it; that processor records the tag's data in the
 * current scope and returns the placeholder text to put in its place. Block tags move the current
 * scope into a child list and back, using one stack list shared by every processor.
 * GetDataStructure returns the root list holding the result.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Html;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Image;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.If;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Link;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Literal;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Loop;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors
{
    public partial class ScopeData
    {
        #region[Properties]
        private string _key = null;
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// Holds a string expression, or a List&lt;ScopeData&gt; while an If or Loop block is open;
        /// the End processors replace that list with a string.
        /// </summary>
        private object _value = null;
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion [Properties]
    }

    public class TagsBuilder
    {
        #region [Fields]
        /// <summary>
        /// This is the root scope: CurrentScope starts here, and GetDataStructure returns this
        /// list.
        /// </summary>
        protected List<ScopeData> DataStructure = new List<ScopeData>();
        private List<BaseTagsProcessor> _processors = null;
        private ValueTagProcessor _valueProcessor = null;
        private List<ScopeData> _currentScope = null;
        #endregion [Fields]

        #region[Properties]

        protected List<BaseTagsProcessor> Processors
        {
            get { return _processors; }
            set { _processors = value; }
        }

        protected ValueTagProcessor ValueProcessor
        {
            get { return _valueProcessor; }
            set { _valueProcessor = value; }
        }

        protected List<ScopeData> CurrentScope
        {
            get { return _currentScope; }
            set { _currentScope = value; }
        }
        #endregion [Properties]


        #region [Ctor]
        public TagsBuilder()
        {
            // One list is given to every processor: If and Loop push the scope they open from, and
            // EndIf and EndLoop read and pop it.
            List<List<ScopeData>> templateParsedData = new List<List<ScopeData>>();
            ValueProcessor = new ValueTagProcessor(templateParsedData);
            // Order matters, because the first processor whose CanProcess accepts a tag handles
            // it.
            this.Processors = new List<BaseTagsProcessor>()
            {
                new IfTagProcessor(templateParsedData),
                new EndIfTagProcessor(templateParsedData),
                new ExpressionTagProcessor(templateParsedData),
                new LoopTagProcessor(templateParsedData),
                new EndLoopTagProcessor(templateParsedData),
                new ImageTagProcessor(templateParsedData),
                new LinkTagProcessor(templateParsedData),
                new HTMLTagProcessor(templateParsedData)
            };

            CurrentScope = DataStructure;
        }
        #endregion [Ctor]

        #region [Methods]
        public string Add(string tag)
        {
            BaseTagsProcessor processor = this.GetProcessor(tag);
            string tagName = processor.GetNewUniqueTagName();
            // Process runs before GetScope: it adds the tag's data to the current scope, and for
            // block tags pushes that scope. The scope GetScope then returns becomes the target for
            // the next tag.
            string result = processor.Process(tag, tagName, this.CurrentScope);
            this.CurrentScope = processor.GetScope(tagName, this.CurrentScope);
            return result;
        }

        public List<ScopeData> GetDataStructure()
        {
            return DataStructure;
        }

        protected BaseTagsProcessor GetProcessor(string tag)
        {
            BaseTagsProcessor result = this.Processors.Where(p => p.CanProcess(tag)).FirstOrDefault();
            if (result == null)
            {
                // ValueTagProcessor accepts any tag, so it is kept out of the list and used only
                // when no listed processor matches.
                return this.ValueProcessor;
            }

            return result;
        }
        #endregion [Methods]
    }
}
