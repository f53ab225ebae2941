/*
 * Exposes application settings as static read-through properties over
 * ConfigurationManager.AppSettings, grouped into nested classes per area (Azure storage,
 * cancellation, HTTP trigger limits, SharePoint app credentials, timer job heartbeat). Nothing is
 * cached except the timer job instance id, so every access reads the configuration again. Plain
 * int properties use int.Parse and throw when the key is missing or not a number, while the ones
 * routed through GetIntSetting fall back to a default.
 */
using System;
using System.Configuration;

namespace zenririx.SPNotifications.Common
{
    public static partial class AppConfig
    {
        /// <summary>
        /// int.Parse throws ArgumentNullException when the key is absent and FormatException when
        /// the text is not an integer, so each of these settings must be present.
        /// </summary>
        public static int ItemsPostponeBatch => int.Parse(ConfigurationManager.AppSettings["ItemsPostponeBatch"]);
        public static int MaxThreadsNumber => int.Parse(ConfigurationManager.AppSettings["MaxThreadsNumber"]);
        public static int MaxExpressioinLoopCount => int.Parse(ConfigurationManager.AppSettings["MaxExpressioinLoopCount"]);
        /// <summary>
        /// Reads the key "MaxJobsCount", not a key named after the property.
        /// </summary>
        public static int JobsPoolLenght => int.Parse(ConfigurationManager.AppSettings["MaxJobsCount"]);
        public static int JobsPerTenant => int.Parse(ConfigurationManager.AppSettings["JobsPerTenant"]);
        public static int TAMaxThreadsCount => int.Parse(ConfigurationManager.AppSettings["TAMaxThreadsCount"]);
        public static int PriorityTimeIntervalInMinutes => int.Parse(ConfigurationManager.AppSettings["PriorityTimeIntervalInMinutes"]);
        public static int MaxTimePeriodToGetLatestChangesInHours => int.Parse(ConfigurationManager.AppSettings["MaxTimePeriodToGetLatestChangesInHours"]);
        public static int LogThreadDiagnosticsIntervalInSeconds => int.Parse(ConfigurationManager.AppSettings["LogThreadDiagnosticsIntervalInSeconds"]);

        /// <summary>
        /// Returns fallback when the key is missing, empty or not a valid int, e.g. "abc" or ""
        /// yields the fallback and "45" yields 45.
        /// </summary>
        private static int GetIntSetting(string key, int fallback)
        {
            int value;
            if (!int.TryParse(ConfigurationManager.AppSettings[key], out value)) return fallback;
            return value;
        }

        public static class AzureConfig
        {
            /// <summary>
            /// Returns null when the key is absent; no validation is done here.
            /// </summary>
            public static string StorageConnectionString => ConfigurationManager.AppSettings["BlobStorageConnectionString"];
            public static string StorageContainer => ConfigurationManager.AppSettings["BlobContainerName"];
        }

        public static class Cancellation
        {
            /// <summary>
            /// Falls back to 30 seconds when CancelCheckIntervalInSeconds is missing or unparsable.
            /// </summary>
            public static int CheckIntervalSeconds => AppConfig.GetIntSetting("CancelCheckIntervalInSeconds", 30);
        }

        public static class HttpTrigger
        {
            public static int MaxFilesPerRequest => int.Parse(ConfigurationManager.AppSettings["MaxFilesPerRequest"]);
            public static int MaxFileSizeMB => int.Parse(ConfigurationManager.AppSettings["MaxFileSizeMB"]);
            public static int MaxTotalFilesSizeMB => int.Parse(ConfigurationManager.AppSettings["MaxTotalFilesSizeMB"]);
            public static int MaxBodySizeMB => int.Parse(ConfigurationManager.AppSettings["MaxBodySizeMB"]);
        }

        public static string HttpTriggerLocalStorageFilesPath => ConfigurationManager.AppSettings["HttpTriggerLocalStorageFilesPath"];

        public static class SharePointApp
        {
            public static string ClientId => ConfigurationManager.AppSettings["SO_ClientId"];

            public static string IssuerId
            {
                get
                {
                    var value = ConfigurationManager.AppSettings["SO_IssuerId"];
                    // A blank or whitespace SO_IssuerId falls back to ClientId, so the issuer
                    // equals the client id unless it is set explicitly.
                    return !string.IsNullOrWhiteSpace(value) ? value : ClientId;
                }
            }

            public static string CertificateThumbprint => ConfigurationManager.AppSettings["SO_CertificateThumbprint"];

            public static string Realm => ConfigurationManager.AppSettings["SO_Realm"];

            /// <summary>
            /// True when the client id and the certificate thumbprint are configured.
            /// </summary>
            public static bool IsConfigured => !string.IsNullOrWhiteSpace(ClientId) && !string.IsNullOrWhiteSpace(CertificateThumbprint);

            /// <summary>
            /// Warning message when SharePointApp is not configured, or null when everything is in place.
            /// </summary>
            public static string ConfigurationWarning
            {
                get
                {
                    // Returns null as soon as both required values are present, so callers can
                    // treat a non-null result as the warning to log.
                    if (IsConfigured) return null;
                    // Collects the names of the blank settings to list them in the message.
                    var missing = new System.Collections.Generic.List<string>();
                    if (string.IsNullOrWhiteSpace(ClientId)) missing.Add("SO_ClientId");
                    if (string.IsNullOrWhiteSpace(CertificateThumbprint)) missing.Add("SO_CertificateThumbprint");
                    // The verb follows the count: one missing key gives "SO_ClientId is empty",
                    // two give "SO_ClientId, SO_CertificateThumbprint are empty".
                    return "SharePointApp is NOT configured. Missing appSettings: " + string.Join(", ", missing) +
                           (missing.Count == 1 ? " is" : " are") + " empty. " +
                           "Build config should inject them from Azure Key Vault. " +
                           "Tenant communication and calculated fields will fail until credentials are present.";
                }
            }
        }

        public static class TimerJob
        {
            /// <summary>
            /// Holds the resolved instance id after the first access to InstanceId; it stays null
            /// until then.
            /// </summary>
            private static string _instanceId;

            /// <summary>
            /// Unique identifier of this host instance in the timer job heartbeat.
            /// Resolution order: WEBSITE_INSTANCE_ID -> SO_HostInstanceId (explicit config) -> Environment.MachineName (fallback).
            /// </summary>
            public static string InstanceId => _instanceId ?? (_instanceId = ResolveInstanceId());

            private static string ResolveInstanceId()
            {
                // WEBSITE_INSTANCE_ID is set by Azure App Service per running instance, so it
                // takes precedence when present.
                var azure = Environment.GetEnvironmentVariable("WEBSITE_INSTANCE_ID");
                if (!string.IsNullOrEmpty(azure)) return azure;

                var configured = ConfigurationManager.AppSettings["SO_HostInstanceId"];
                // The configured value is trimmed so surrounding whitespace does not change the
                // id.
                if (!string.IsNullOrWhiteSpace(configured)) return configured.Trim();

                // Last resort when neither the environment variable nor the setting is available.
                return Environment.MachineName;
            }

            /// <summary>
            /// Heartbeat interval in seconds.
            /// Default 60 s.
            /// </summary>
            public static int HeartbeatTimeSeconds => AppConfig.GetIntSetting("TimerJob_HeartbeatTime", 60);

            /// <summary>
            /// Threshold in minutes after which a host with no heartbeat is considered OFFLINE.
            /// Default 5 min.
            /// </summary>
            public static int OfflineThresholdMinutes => AppConfig.GetIntSetting("TimerJob_OfflineThresholdMinutes", 5);
        }
    }
}
