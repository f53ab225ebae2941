/*
 * Opens a Loop block. The tag's text after its first five characters is kept as the loop
 * configuration in a new child list, together with the block's name. That list is added to the
 * current scope under the tag's unique name. The current scope is pushed on the shared stack and
 * GetScope returns the child list, so the body's tags collect there until EndLoopTagProcessor
 * turns them into one expression.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Loop
{
    public class LoopTagProcessor : BaseTagsProcessor
    {
        #region [Ctor]
        public LoopTagProcessor(List<List<ScopeData>> globalScope) : base(SupportedTags.Loop, globalScope) { }
        #endregion [Ctor]

        #region [Methods]
        public override string Process(string tag, string tagName, List<ScopeData> currentScope)
        {
            string tagConfiguration = tag.Length >= 5 ? tag.Substring(5) : string.Empty;
            currentScope.Add(new ScopeData()
            {
                Key = tagName,
                Value = new List<ScopeData>()
                {
                    new ScopeData()
                    {
                        Key = TagPlaceholders.NestingTagName,
                        Value = tagName,
                    },
                    new ScopeData()
                    {
                        Key = ForTemplatePlaceholders.TagConfiguration,
                        Value = tagConfiguration
                    }
                }
            });
            this.GlobalScope.Add(currentScope);
            return this.GetPlaceholder(Delimiters.TagStartDelimiter, tagName);
        }

        /// <summary>
        /// Returns the child list that Process added, found by its unique name.
        /// </summary>
        public override List<ScopeData> GetScope(string tagScopeName, List<ScopeData> scope)
        {
            return scope.Where(d => d.Key == tagScopeName).Select(d => d.Value).FirstOrDefault() as List<ScopeData>;
        }

        public override bool CanProcess(string tag)
        {
            string tagName = StringEnum.GetStringValue(this.Name);
            return tag.StartsWith(tagName);
        }
        #endregion [Methods]
    }
}
