/*
 * Closes an If block. The body scope's values are copied up into the enclosing scope, and the If
 * entry's child list in that scope is replaced by the stored condition expression. The enclosing
 * scope is then popped off the shared stack so later tags go back into it. Process must run before
 * GetScope, because Process reads the top of the stack that GetScope removes.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerUtilities;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.If
{
    public class EndIfTagProcessor : BaseTagsProcessor
    {
        #region [Ctor]
        public EndIfTagProcessor(List<List<ScopeData>> globalScope) : base(SupportedTags.EndIf, globalScope) { }
        #endregion [Ctor]

        #region [Methods]
        public override string Process(string tag, string tagName, List<ScopeData> currentScope)
        {
            // This is the name of the opening If, seeded into the body by IfTagProcessor; it is
            // null when the scope holds no such entry.
            string endIfTagName = currentScope.Where(d => d.Key == TagPlaceholders.NestingTagName).Select(d => d.Value).FirstOrDefault()?.ToString();
            if (this.GlobalScope.Count > 0)
            {
                List<ScopeData> parentScope = this.GlobalScope[this.GlobalScope.Count - 1];
                foreach (ScopeData scopeData in currentScope)
                {
                    // The condition and the nesting name are the block's own bookkeeping. Every
                    // other entry keeps its key in the parent, so it stays reachable after the
                    // block closes.
                    if (scopeData.Key != ForTemplatePlaceholders.IfConditionPlaceHolder && scopeData.Key != TagPlaceholders.NestingTagName)
                    {
                        parentScope.Add(new ScopeData() { Key = scopeData.Key, Value = scopeData.Value });
                    }
                }

                ScopeData startIfScope = parentScope.Where(s => s.Key == endIfTagName).FirstOrDefault();
                if (startIfScope != null)
                {
                    object ifContitionObj = currentScope.Where(v => v.Key == ForTemplatePlaceholders.IfConditionPlaceHolder).Select(v => v.Value).FirstOrDefault();
                    if (ifContitionObj != null)
                    {
                        startIfScope.Value = ifContitionObj;
                    }
                }
            }
            // Uses the opening If's name rather than this tag's own, so the start and end
            // placeholders share one name.
            return this.GetPlaceholder(Delimiters.TagEndDelimiter, endIfTagName);
        }

        public override List<ScopeData> GetScope(string tagScopeName, List<ScopeData> scope)
        {
            if (this.GlobalScope.Count > 0)
            {
                List<ScopeData> parentScope = this.GlobalScope[this.GlobalScope.Count - 1];
                this.GlobalScope.RemoveAt(this.GlobalScope.Count - 1);
                return parentScope;
            }

            // With an empty stack, the following tags go into a fresh list that is not part of the
            // builder's data structure.
            return new List<ScopeData>();
        }

        public override bool CanProcess(string tag)
        {
            string tagName = StringEnum.GetStringValue(this.Name);
            return tag.StartsWith(tagName);
        }
        #endregion [Methods]
    }
}
