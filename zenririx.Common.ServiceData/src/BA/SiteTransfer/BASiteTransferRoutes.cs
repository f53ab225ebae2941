namespace zenririx.Common.ServiceData.BA.SiteTransfer
{
    /// <summary>
    /// Paths, relative to a BA instance's base URL, of the calls BASiteTransferService makes. The
    /// availability check is the API's own api/maintenance/checkavailability; the transfer paths are
    /// served by the BA instance's site transfer endpoints.
    /// </summary>
    public static class BASiteTransferRoutes
    {
        public const string AvailabilityCheck = "api/maintenance/checkavailability";

        public const string Inventory = "api/sitetransfer/inventory";

        public const string TenantSites = "api/sitetransfer/tenantsites";

        public const string ExportSite = "api/sitetransfer/export";

        public const string ImportSite = "api/sitetransfer/import";

        public const string DeleteSite = "api/sitetransfer/delete";

        public const string ExportConnectorList = "api/sitetransfer/connectors/export";

        public const string ImportConnectorList = "api/sitetransfer/connectors/import";

        public const string ConnectorState = "api/sitetransfer/connectors/state";
    }
}
