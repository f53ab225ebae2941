/*
 * Holds evaluated results for document generation; the constructor sets the list to empty, so it
 * starts non-null.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{
    public class DocXEvaluationResultMapping
    {
        public DocXEvaluationResultMapping()
        {
            EvaluatedResults = new List<DocxEvaluatedResults>();
        }

        public List<DocxEvaluatedResults> EvaluatedResults { get; set; }
    }
    
}
