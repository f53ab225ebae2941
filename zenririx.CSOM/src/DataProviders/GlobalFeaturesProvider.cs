using Microsoft.SharePoint.Client;
using zenririx.Common.SPAccessProvider.ContextProviders;

namespace zenririx.CSOM.DataProviders
{
    public class GlobalFeaturesConfig
    {
        bool isDebugModeEnabled;
        public bool IsDebugModeEnabled { get => isDebugModeEnabled; set => isDebugModeEnabled = value; }

        bool isMaintenanceMode;
        public bool IsMaintenanceMode { get => isMaintenanceMode; set => isMaintenanceMode = value; }

        string maintenanceMessage;
        public string MaintenanceMessage { get => maintenanceMessage; set => maintenanceMessage = value; }
    }

    /// <summary>
    /// Holds a client context for reading global feature settings. The context-provider constructor
    /// fetches the context once, at construction time.
    /// </summary>
    public class GlobalFeaturesProvider
    {
        private readonly ClientContext _ctx;

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalFeaturesProvider"/> class.
        /// </summary>
        /// <param name="contextProvider">Specific context provider</param>
        public GlobalFeaturesProvider(IContextProvider contextProvider) : this(contextProvider.GetContext()) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalFeaturesProvider"/> class.
        /// </summary>
        /// <param name="context">Client context</param>
        public GlobalFeaturesProvider(ClientContext context)
        {
            this._ctx = context;
        }

        public ClientContext Context => this._ctx;
    }
}
