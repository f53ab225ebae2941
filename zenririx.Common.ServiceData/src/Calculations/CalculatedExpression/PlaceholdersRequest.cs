/*
 * Asks for the placeholders offered for a list, given the accelerator type, the current action and
 * a prefix string.
 */
using System;

namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public class PlaceholdersRequest : BaseRequest
    {
        public PlaceholdersRequest()
        {
        }

        public Guid ListId { get; set; }
        public ExpressionAcceleratorType Accelerator { get; set; }
        public CurrentActionDTO CurrentAction { get; set; }
        public string Prefix { get; set; }
    }
}
