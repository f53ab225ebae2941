/*
 * Extends an expression evaluation request with a query to run: the list to query, whether it is a
 * library, the fields to return, and the IsFilterPropertyForSA flag.
 */
using System;
using System.Collections.Generic;

namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public class RunCamlQueryExpressionRequest : EvaluateExpressionRequest
    {
        public RunCamlQueryExpressionRequest()
        {
        }

        public Guid RunQueryListId { get; set; }
        public bool RunQueryIsLibrary { get; set; }
        public List<ListField> ViewFields { get; set; }
        public bool IsFilterPropertyForSA { get; set; }
    }
}
