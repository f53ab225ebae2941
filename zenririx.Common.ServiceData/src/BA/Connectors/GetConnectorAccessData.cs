namespace zenririx.Common.ServiceData.BA.Connectors
{
    /// <summary>
    /// Extended model for connector access data with additional connector-specific fields.
    /// Inherits from GetAppAccessData to include all base functionality while adding connector-specific properties.
    /// </summary>
    public class GetConnectorAccessData : Apps.GetAppAccessData
    {
        #region Fields

        /// <summary>
        /// Defaults are false and null, so a new instance reports no solution link, no approval
        /// step and no actions until the caller sets them.
        /// </summary>
        private bool _isSolutionRelated;
        private bool _needApproval;
        private bool _isActionsRelated;
        private string _connectorApprovalUrl;

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves the connector fields at those defaults; base-class state comes from the
        /// GetAppAccessData constructor, which runs first.
        /// </summary>
        public GetConnectorAccessData()
        {
        }

        #endregion

        #region Connector-Specific Properties

        /// <summary>
        /// Indicates whether the connector is solution-related (belongs to a solution).
        /// </summary>
        public bool IsSolutionRelated
        {
            get { return _isSolutionRelated; }
            set { _isSolutionRelated = value; }
        }

        /// <summary>
        /// Indicates whether the connector requires approval.
        /// </summary>
        public bool NeedApproval
        {
            get { return _needApproval; }
            set { _needApproval = value; }
        }

        /// <summary>
        /// Indicates whether the connector has associated actions.
        /// </summary>
        public bool IsActionsRelated
        {
            get { return _isActionsRelated; }
            set { _isActionsRelated = value; }
        }

        /// <summary>
        /// URL for connector approval process.
        /// </summary>
        public string ConnectorApprovalUrl
        {
            get { return _connectorApprovalUrl; }
            set { _connectorApprovalUrl = value; }
        }

        #endregion
    }
}
