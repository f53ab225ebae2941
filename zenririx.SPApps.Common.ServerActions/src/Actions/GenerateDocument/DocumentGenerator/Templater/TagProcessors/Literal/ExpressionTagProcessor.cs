/*
 * Handles tags that begin with the IfTagPlaceholderValue or NotTagPlaceholderValue prefix. The
 * whole tag is wrapped in the start and end delimiters, stored in the current scope under the
 * tag's unique name, and replaced by a placeholder for that name.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors.Literal
{
    public class ExpressionTagProcessor : BaseTagsProcessor
    {
        #region [Ctor]
        public ExpressionTagProcessor(List<List<ScopeData>> globalScope) : base(SupportedTags.Expression, globalScope) { }
        #endregion [Ctor]

        #region [Methods]

        public override string Process(string tag, string tagName, List<ScopeData> currentScope)
        {
            currentScope.Add(new ScopeData() { Key = tagName, Value = Delimiters.StartDelimiter + tag + Delimiters.EndDelimiter });
            return this.GetPlaceholder(string.Empty, tagName);
        }

        public override bool CanProcess(string tag)
        {
            return tag.StartsWith(TagPlaceholders.IfTagPlaceholderValue) || tag.StartsWith(TagPlaceholders.NotTagPlaceholderValue);
        }
        #endregion [Methods]
    }
}
