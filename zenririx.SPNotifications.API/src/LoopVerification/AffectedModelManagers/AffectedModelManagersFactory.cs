/*
 * Maps a calculation type to the manager that describes which list fields that kind of
 * configuration reads and writes. Each call creates a new manager instance, and the managers share
 * no state.
 */
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.Calculations;
using zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers.TriggeringActions;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers
{
    internal class AffectedModelManagersFactory
    {
        /// <summary>
        /// Gets the type of the calculation model manager based on.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public IAffectedModelManager GetCalculationModelManager(CalculationType type)
        {
            switch (type)
            {
                case CalculationType.Aggregation:
                   return new AggregationAffectedModelManager();
                case CalculationType.MetadataInheritance:
                   return new MetadataInheritanceAffectedModelManager();
                case CalculationType.CalculatedExpression:
                    return new CalculatedExpressionAffectedModelManager();
                case CalculationType.TriggeredAction:
                    return new TriggeredActionsAffectedModelManager();
            }
            // Any CalculationType not matched above falls through to null, so callers must check
            // the result before calling GetAffectedModel.
            return null;
        }
    }
}
