/*
 * Configuration of a calculated-expression calculation: the expression text, plus the target list
 * (by id and URL) and target column (name and type) that receive the result. The constructor sets
 * the inherited CalculationType to CalculatedExpression.
 */
using System;

namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public class CalculatedExpressionConfigurationModel : CalculationConfigurationModel, ITargetListContainer, ITargetableConfiguration
    {
        public CalculatedExpressionConfigurationModel()
        {
            this.CalculationType = CalculationType.CalculatedExpression;
        }

        public string Expression { get; set; }
        public string TargetColumnName { get; set; }
        public string TargetColumnType { get; set; }
        public Guid TargetListId { get; set; }
        public string TargetListUrl { get; set; }
    }
}
