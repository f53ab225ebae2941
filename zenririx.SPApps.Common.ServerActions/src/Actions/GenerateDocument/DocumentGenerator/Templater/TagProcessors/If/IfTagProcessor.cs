/*
 * Opens an If block. The tag's text after its first three characters becomes the condition, which
 * is stored with the block's name in a new child list added to the current scope under the tag's
 * unique name. The current scope is pushed on the shared stack, and GetScope returns the child
 * list, so the tags up to the matching EndIf are collected inside it.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.If
{
    public class IfTagProcessor : BaseTagsProcessor
    {
        #region [Ctor]
        public IfTagProcessor(List<List<ScopeData>> globalScope) : base(SupportedTags.If, globalScope) { }
        #endregion [Ctor]

        #region [Methods]
        public override string Process(string tag, string tagName, List<ScopeData> currentScope)
        {
            string condition = tag.Length >= 3 ? tag.Substring(3).Trim() : string.Empty;
            // A condition that does not start with the NotTagPlaceholderValue prefix gets the
            // IfTagPlaceholderValue prefix. The result is then wrapped in the start and end
            // delimiters.
            condition = condition.StartsWith(TagPlaceholders.NotTagPlaceholderValue) ? condition : TagPlaceholders.IfTagPlaceholderValue + condition;
            currentScope.Add(new ScopeData()
            {
                Key = tagName,
                Value = new List<ScopeData>()
                {
                    new ScopeData()
                    {
                        Key = TagPlaceholders.NestingTagName,
                        Value = tagName
                    },
                    new ScopeData()
                    {
                        Key = ForTemplatePlaceholders.IfConditionPlaceHolder,
                        Value = Delimiters.StartDelimiter + condition + Delimiters.EndDelimiter,
                    }
                }
            });
            this.GlobalScope.Add(currentScope);
            return this.GetPlaceholder(Delimiters.TagStartDelimiter, tagName);
        }

        public override List<ScopeData> GetScope(string tagScopeName, List<ScopeData> scope)
        {
            // Finds, by its unique name, the child list that Process just added; that list becomes
            // the builder's current scope.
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
