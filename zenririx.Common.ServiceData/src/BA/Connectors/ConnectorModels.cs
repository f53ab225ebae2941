using System;

namespace zenririx.Common.ServiceData.BA.Connectors
{
    /// <summary>
    /// Data model for getting connector information.
    /// </summary>
    public class GetConnectorDataModel
    {
        #region Properties

        /// <summary>
        /// Name of the connector to retrieve.
        /// </summary>
        public string ConnectorName { get; set; }

        /// <summary>
        /// Tenant ID for multi-tenant support.
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>
        /// Tenant URL for multi-tenant support.
        /// </summary>
        public string TenantUrl { get; set; }

        /// <summary>
        /// Solution ID if the connector is solution-related.
        /// </summary>
        public Guid? SolutionId { get; set; }

        /// <summary>
        /// JSON data of the connector.
        /// </summary>
        public string DataJSON { get; set; }

        /// <summary>
        /// Indicates whether the connector is solution-related.
        /// </summary>
        public bool IsSolutionRelated { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// TenantId starts as Guid.Empty and SolutionId as null. IsSolutionRelated is a separate
        /// flag, and nothing in this model keeps it consistent with SolutionId.
        /// </summary>
        public GetConnectorDataModel()
        {
        }

        #endregion
    }

    /// <summary>
    /// Data model for updating connector data.
    /// </summary>
    public class UpdateConnectorDataModel
    {
        #region Properties

        /// <summary>
        /// Name of the connector to update.
        /// </summary>
        public string ConnectorName { get; set; }

        /// <summary>
        /// Tenant ID for multi-tenant support.
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>
        /// Site URL associated with the connector.
        /// </summary>
        public string SiteUrl { get; set; }

        /// <summary>
        /// Solution ID if the connector is solution-related.
        /// </summary>
        public Guid? SolutionId { get; set; }

        /// <summary>
        /// Updated JSON data of the connector.
        /// </summary>
        public string DataJSON { get; set; }

        /// <summary>
        /// Indicates whether the connector is solution-related.
        /// </summary>
        public bool IsSolutionRelated { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Same defaults as GetConnectorDataModel, but the connector is addressed by SiteUrl
        /// instead of TenantUrl. DataJSON holds the replacement connector JSON as a raw string.
        /// </summary>
        public UpdateConnectorDataModel()
        {
        }

        #endregion
    }

    /// <summary>
    /// Data model for updating connector settings and approval status.
    /// </summary>
    public class UpdateConnectorSettingsModel : Apps.ApproveAppModel
    {
        #region Properties

        /// <summary>
        /// Solution ID associated with the connector.
        /// </summary>
        public Guid SolutionId { get; set; }

        /// <summary>
        /// Sites to approve for the connector.
        /// </summary>
        public string SitesToApprove { get; set; }

        /// <summary>
        /// Sender of the approval request.
        /// </summary>
        public string Sender { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Unlike the other connector models, SolutionId here is not nullable, so an unset value is
        /// Guid.Empty rather than null. SitesToApprove is a single string, and this model does not
        /// define how several sites are packed into it.
        /// </summary>
        public UpdateConnectorSettingsModel()
        {
        }

        #endregion
    }
}
