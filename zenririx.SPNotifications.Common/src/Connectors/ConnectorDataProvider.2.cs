/*
 * Implements IConnectorDataProvider, whose GetData takes a connector name, tenant id, site URL,
 * solution id and a solution-related flag. In this version GetData returns null for every call.
 */
namespace zenririx.SPNotifications.Common.Connectors
{
    using System;
    using System.Collections.Generic;

    using zenririx.PartnerPortal.Connectors.ConnectorData;

    public class ConnectorDataProvider : IConnectorDataProvider
    {
        private readonly Dictionary<string, IConnectorData> connectorDataCache = new Dictionary<string, IConnectorData>();

        public ConnectorDataProvider()
        {
        }

        public IConnectorData GetData(string connectorName, Guid tenantId, string siteUrl, Guid solutionId, bool isSolutionRelated)
        {
            return null;
        }
    }
}
