using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    /// <summary>
    /// Docx Evalution result mapping
    /// </summary>
    public class DocXEvaluationResultMapping
    {
        private List<DocxEvaluatedResults> evaluatedResults;
        /// <summary>
        /// Ctor
        /// </summary>
        public DocXEvaluationResultMapping()
        {
            // This starts as an empty list so callers can add results right away. The setter still
            // accepts null or a shared list.
            EvaluatedResults = new List<DocxEvaluatedResults>();
        }
        /// <summary>
        /// Evaluation Results
        /// </summary>
        public List<DocxEvaluatedResults> EvaluatedResults { get => evaluatedResults; set => evaluatedResults = value; }
    }
}
