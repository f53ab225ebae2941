/*
 * Serves as the fallback for tags no other processor accepts, and its CanProcess accepts every
 * tag. The raw tag is turned into a placeholder and stored under a new unique name, and a
 * placeholder for that name is returned in its place.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Literal
{
    public class ValueTagProcessor : BaseTagsProcessor
    {
        #region [Ctor]
        public ValueTagProcessor(List<List<ScopeData>> globalScope) : base(SupportedTags.Value, globalScope) { }
        #endregion [Ctor]

        #region [Methods]

        public override string Process(string tag, string tagName, List<ScopeData> currentScope)
        {
            currentScope.Add(new ScopeData() { Key = tagName, Value = this.GetPlaceholder(string.Empty, tag) });
            return this.GetPlaceholder(string.Empty, tagName);
        }

        public override bool CanProcess(string tag)
        {
            return true;
        }
        #endregion [Methods]
    }
}
