/*
 * Sends connector-related requests to two remote HTTP endpoints through ServiceConnector and
 * defines the models those requests carry. Requests for connector data, required connectors and
 * app-permission approval go to the main API base address. Connector approval and trust checks go
 * to the connector host. Each method builds its URL by joining a configured base address to a
 * fixed path and query, awaits one ServiceConnector call and returns its ServiceResponse as is. No
 * state is kept between calls, because both base addresses are read again from app settings each
 * time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading.Tasks;
using System.Web;
using zenririx.Common.ServiceData.BA.Apps;

namespace zenririx.Common.ServiceData.BA.Connectors
{
    public partial class ConnectorService
    {
        /// <summary>
        /// Base address of the main API, read from the ZenriRix_API app setting on every access. If
        /// the key is absent the value is null, so the URLs built from it are relative.
        /// </summary>
        private static string Site
        {
            get
            {
                return ConfigurationManager.AppSettings[@"ZenriRix_API"];
            }
        }

        /// <summary>
        /// Base address of the connector host, read from ZenriRix_Connector_API on every access.
        /// </summary>
        private static string ConnectorUrl
        {
            get
            {
                return ConfigurationManager.AppSettings[@"ZenriRix_Connector_API"];
            }
        }

        public static async Task<ServiceResponse<bool>> UpdateConnectorData(UpdateConnectorDataModel settings) {
            // The settings model is sent as the request body, and the response payload is read as
            // a bool.
            return await ServiceConnector.PostAsync<bool>( Site + "/Connectors/UpdateConnectorData", settings );
        }

        public static async Task<ServiceResponse<List<string>>> GetRequiredConnectors(Guid solutionId, string webUrl)
        {
            // Both inputs go in the query string and the body is null; the Guid is written in "D"
            // form (32 hex digits grouped 8-4-4-4-12 with hyphens), then URL-encoded along with
            // webUrl.
            return await ServiceConnector.PostAsync<List<string>>(Site + "/Connectors/GetRequiredConnectors?solutionId=" + HttpUtility.UrlEncode(solutionId.ToString("D")) + "&url=" + HttpUtility.UrlEncode(webUrl), null);
        }

        public static async Task<ServiceResponse<bool>> ApproveAppPermissions(ApproveAppModel model)
        {
            return await ServiceConnector.PostAsync<bool>(Site + "/Connectors/ApproveAppPermissions", model);
        }

        public static async Task<ServiceResponse<bool>> ApproveConnector(ApproveConnectorModel model)
        {
            // Unlike the methods above, this goes to the connector host and picks the operation
            // with the method query parameter.
            return await ServiceConnector.PostAsync<bool>(ConnectorUrl + "/App_Data/Connectors.aspx?method=approveConnector", model);
        }

        public static async Task<ServiceResponse<bool>> CheckConnectorTrust(string tenantUrl, string connectorInternalName, string solutionId = null)
        {
            // This is issued as a GET, so only the query carries data; tenantUrl is path-encoded
            // and connectorInternalName is appended as given.
            return await ServiceConnector.GetAsync<bool>(ConnectorUrl + "/App_Data/Connectors.aspx?method=checkTrust&tenantUrl=" + HttpUtility.UrlPathEncode(tenantUrl) + "&connector=" + connectorInternalName);
        }
    }

    /// <summary>
    /// Mutable holder for connector data keyed by connector name and tenant; SolutionId is
    /// nullable, so an instance can carry no solution at all.
    /// </summary>
    public class GetConnectorDataModel
    {
        private string _connectorName;
        private Guid _tenantId;
        private string _tenantUrl;
        private Guid? _solutionId;
        private string _dataJSON;
        private bool _isSolutionRelated;

        public GetConnectorDataModel() { }
        public string ConnectorName { get => _connectorName; set => _connectorName = value; }
        public Guid TenantId { get => _tenantId; set => _tenantId = value; }
        public string TenantUrl { get => _tenantUrl; set => _tenantUrl = value; }
        public Guid? SolutionId { get => _solutionId; set => _solutionId = value; }
        public string DataJSON { get => _dataJSON; set => _dataJSON = value; }
        public bool IsSolutionRelated { get =>_isSolutionRelated; set => _isSolutionRelated = value; }
    }

    /// <summary>
    /// Body posted by UpdateConnectorData; it matches GetConnectorDataModel except that the target
    /// is given by SiteUrl instead of TenantUrl.
    /// </summary>
    public class UpdateConnectorDataModel
    {
        private string _connectorName;
        private Guid _tenantId;
        private string _siteUrl;
        private Guid? _solutionId;
        private string _dataJSON;
        private bool _isSolutionRelated;

        public UpdateConnectorDataModel() { }
        public string ConnectorName { get => _connectorName; set => _connectorName = value; }
        public Guid TenantId { get => _tenantId; set => _tenantId = value; }
        public string SiteUrl { get => _siteUrl; set => _siteUrl = value; }
        public Guid? SolutionId { get => _solutionId; set => _solutionId = value; }
        public string DataJSON { get => _dataJSON; set => _dataJSON = value; }
        public bool IsSolutionRelated { get => _isSolutionRelated; set => _isSolutionRelated = value; }
    }

    /// <summary>
    /// Extends ApproveAppModel with a solution id, a SitesToApprove string and a Sender; SolutionId
    /// is non-nullable, so it is Guid.Empty when unset.
    /// </summary>
    public class UpdateConnectorSettingsModel : ApproveAppModel
    {
        private Guid _solutionId;
        private string _sitesToApprove;
        private string _sender;

        public UpdateConnectorSettingsModel() { }

        public Guid SolutionId { get => _solutionId; set => _solutionId = value; }
        public string SitesToApprove { get => _sitesToApprove; set => _sitesToApprove = value; }
        public string Sender { get => _sender; set => _sender = value; }
    }
}
