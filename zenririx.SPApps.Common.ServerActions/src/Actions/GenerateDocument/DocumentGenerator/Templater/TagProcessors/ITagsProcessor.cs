/*
 * Declares a processor that rewrites a template tag, using its tag name and the current list of
 * scope data.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors
{
    public interface ITagsProcessor
    {
        string Process(string tag, string tagName, List<ScopeData> currentScope);
        bool CanProcess(string tag);
    }
}
