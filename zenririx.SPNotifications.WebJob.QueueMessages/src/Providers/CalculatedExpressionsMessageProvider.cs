/*
 * Supplies the calculated-expression pieces that GenericMessageProvider assembles into a queue
 * message. GetMessage takes the handler from GetHandler and the data from GetData. GetInitMessage
 * or GetDeleteMessage then sets that handler's Type from GetInitType or GetDeleteType.
 * MessageProvidersFactory picks this class when the configuration's type name, cut at its first
 * underscore, equals CalculatedExpression.
 */
using System.Collections.Generic;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers;
using zenririx.SPNotifications.WebJob.QueueMessages.QueueMessageHandlers.Calculations;

namespace zenririx.SPNotifications.WebJob.QueueMessages.Providers
{
    /// <summary>
    /// This class represents a New/Update/Delete handles to the CalculatedExpressions
    /// </summary>
    public class CalculatedExpressionsMessageProvider : GenericMessageProvider<CalculatedExpression>
    {
        public CalculatedExpressionsMessageProvider(CalculatedExpression configuration) : base(configuration) { }
        protected override NotificationMessageHandler GetHandler()
        {
            return new CalculatedExpressionMessageHandler();
        }

        protected override Dictionary<string, object> GetData()
        {
            // The handler gets the expression through the "ExpressionId" key. Its value is read
            // from Configuration.Id each time a message is built.
            return new Dictionary<string, object>() { { "ExpressionId", Configuration.Id } };
        }

        protected override ActionType GetInitType()
        {
            return ActionType.InvokeCalculatedExpressionDeployment;
        }

        protected override ActionType GetDeleteType(DeleteMethodType deleteMethod)
        {
            switch (deleteMethod)
            {
                case DeleteMethodType.Delete:
                    return ActionType.UserDeleteExpressions;
                case DeleteMethodType.DeleteAndUninstall:
                    return ActionType.UserDeleteExpressionsAndUninstall;
                case DeleteMethodType.DeleteAndUninstallForceCenter:
                    return ActionType.DeleteExpressionsAndUninstallByForce;
                default:
                    // Any other delete method throws, so GetDeleteMessage throws too and returns
                    // no message.
                    throw new System.NotSupportedException();
            }
        }
    }
}
