/*
 * Picks the configuration manager for a calculation type. Each one is built with the Id-based
 * constructor, so its entity is loaded lazily on first use.
 */
using System;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.Common.Messages;
using zenririx.SPNotifications.DataAccess;

namespace zenririx.SPNotifications.API.Configuration
{
    class ConfigurationManagersFactory
    {
        public IConfigurationManager GetManager(int id, CalculationType calculationType, UnitOfWork unitOfWork, QueueMessageSender queueManager)
        {
            switch (calculationType)
            {
                case CalculationType.Aggregation:
                    return new AggregationConfigurationManager(id, unitOfWork, queueManager);
                case CalculationType.SystemField:
                    return new MetadataConfigurationManager(id, unitOfWork, queueManager);
                case CalculationType.CalculatedExpression:
                    return new ExpressionsConfigurationManager(id, unitOfWork, queueManager);
                // Any other calculation type, including values outside the enum, throws
                // ArgumentOutOfRangeException carrying the offending value.
                default:
                    throw new ArgumentOutOfRangeException(nameof(calculationType), calculationType, null);
            }
        }
    }
}
