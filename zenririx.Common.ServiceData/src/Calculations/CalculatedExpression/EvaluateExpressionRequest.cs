/*
 * Asks for an expression to be evaluated against one list item, given by list Guid and item id,
 * with an accelerator type.
 */
using System;

namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public class EvaluateExpressionRequest : BaseRequest
    {
        public EvaluateExpressionRequest()
        {
        }

        public string Expression { get; set; }
        public Guid ListId { get; set; }
        public int ListItemId { get; set; }
        public ExpressionAcceleratorType Accelerator { get; set; }
    }
}
