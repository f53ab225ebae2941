/*
 * Extends the shared placeholder evaluation model with document-generation data: loop data and a
 * list of scope data entries.
 */
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    public class DocXEvaluatePlaceholderModel : ServerActions.Models.EvaluatePlaceholderModel
    {
        public LoopData LoopData { get; set; }
        
        public List<ScopeData> OriginalData { get; set; }
    }
}
