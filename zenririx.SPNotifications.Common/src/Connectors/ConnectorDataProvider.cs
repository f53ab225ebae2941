/*
 * Implements IConnectorDataProvider: GetData takes a connector name, tenant id, site URL, solution
 * id and a flag saying whether the connector is referenced by an app manifest, and returns an
 * IConnectorData; each instance also owns a string-keyed IConnectorData dictionary.
 */
using System;
using System.Collections.Generic;
using zenririx.PartnerPortal.Connectors.ConnectorData;

namespace zenririx.SPNotifications.Common.Connectors
{
    /// <summary>
    /// Provides ConnectorData instances
    /// </summary>
    public class ConnectorDataProvider : IConnectorDataProvider
    {
        //Stores the initialization data of the present ConnectorData object
        private Dictionary<string, IConnectorData> ConnectorsData { get; set; } = new Dictionary<string, IConnectorData>();
        /// <summary>
        /// Provides a connector data instance
        /// </summary>
        /// <param name="connectorName">The connector name</param>
        /// <param name="tenantId">The tenant Id</param>
        /// <param name="siteUrl">The site URL</param>
        /// <param name="solutionId">The solution Id</param>
        /// <param name="isSolutionRelated">True if referenced by an app manifest, false otherwise</param>
        /// <returns></returns>
        public IConnectorData GetData(string connectorName, Guid tenantId, string siteUrl, Guid solutionId, bool isSolutionRelated)
        {
            return null;
        }
    }
}
