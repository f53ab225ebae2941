/*
 * Extends EvaluatePlaceholderModel with two properties: loop data and a list of scope data. Both
 * are plain get/set wrappers over backing fields with no checks. They start null.
 */
using System.Collections.Generic;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts.LoopContext.DataProviders;
using zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator.Templater.TagProcessors;
using zenririx.SPApps.Common.ServerActions.Models;




namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    /// <summary>
    /// DocX Evaluation Model
    /// </summary>
    public class DocXEvaluatePlaceholderModel : EvaluatePlaceholderModel
    {
        private LoopData loopData;
        /// <summary>
        /// Nothing in this class fills or copies this list. Callers share whatever list they
        /// assign.
        /// </summary>
        private List<ScopeData> originalData;
        /// <summary>
        /// LooP Data
        /// </summary>
        public LoopData LoopData { get => loopData; set => loopData = value; }
        /// <summary>
        /// Original Data
        /// </summary>
        public List<ScopeData> OriginalData { get => originalData; set => originalData = value; }
    }
}
