namespace zenririx.PartnerPortal.Connectors.ConnectorData
{
    using System;

    /// <summary>
    /// Interface that is used to retrieve data required by the connector.
    /// </summary>
    public interface IConnectorDataProvider
    {
        /// <summary>
        /// Gets the data specific to the connector, identified by the provided connector name and other parameters.
        /// </summary>
        /// <param name="connectorName">Name of the Office 365 connector.</param>
        /// <param name="tenantId">ID of the tenant where Office 365 connector is executed.</param>
        /// <param name="siteUrl">URL of the site when Office 365 connector is executed.</param>
        /// <param name="solutionId">Customer Partner solution ID that is used for routing to 3rd party SaaS application (Customer Partner package).</param>
        /// <param name="isSolutionRelated"> Indicates whether Office 365 connector is solution related (that is, called from SAAS routing application).</param>
        /// <returns>Connector-specific data.</returns>
        /// <exception cref="ConnectorRequestValidationException">Customer Partner solution ID check is failed.</exception>
        /// <exception cref="ConnectorRequestValidationException">User was not found in the provided tenant.</exception>
        IConnectorData GetData(string connectorName, Guid tenantId, string siteUrl, Guid solutionId, bool isSolutionRelated);
    }
}
