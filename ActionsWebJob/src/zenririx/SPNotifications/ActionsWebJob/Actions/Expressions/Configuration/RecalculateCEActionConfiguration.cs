/*
 * Recalculation settings that carry one calculated expression and return it as the retrievable
 * configuration for the recalculation run.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Calculating;
using zenririx.SPNotifications.ActionsWebJob.Enums;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Expressions.Configuration
{
    public class RecalculateCEActionConfiguration : RecalculateActionConfiguration
    {
        CalculatedExpression _calculatedExpression;

        public RecalculateCEActionConfiguration(CalculatedExpression expression)
        {
            SetExpression(expression);
        }

        public CalculatedExpression Expression => _calculatedExpression;

        void SetExpression(CalculatedExpression value)
        {
            _calculatedExpression = value;
        }

        /// <summary>
        /// Returns the expression given to the constructor, which can be null if null was passed.
        /// </summary>
        public override IRetrievableConfiguration GetConfiguration()
        {
            return Expression;
        }
    }
}
