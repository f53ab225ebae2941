namespace zenririx.SPNotifications.Common
{
    using System.Configuration;

    /// <summary>
    /// Reads values from the app settings
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// Gets the amount of items is postponed in each batch
        /// </summary>
        public static int ItemsPostponeBatch
        {
            get
            {
                // Every numeric setting is read again on each access, with no caching. A missing
                // key makes int.Parse throw ArgumentNullException, and a non-integer value makes
                // it throw FormatException.
                return int.Parse(ConfigurationManager.AppSettings["ItemsPostponeBatch"]);
            }
        }

        /// <summary>
        /// Gets the max number of threads that can run concurrently.
        /// </summary>
        public static int MaxThreadsNumber
        {
            get
            {
                // Same parsing rules: the key must exist and hold an integer.
                return int.Parse(ConfigurationManager.AppSettings["MaxThreadsNumber"]);
            }
        }

        /// <summary>
        /// Gets the maximum number of times the calculated expressions will be re-evaluated when dependant calculations are found
        /// </summary>
        public static int MaxExpressioinLoopCount
        {
            get
            {
                // The property name is spelled differently from its key "MaxExpressionLoopCount";
                // the key is what must appear in config.
                return int.Parse(ConfigurationManager.AppSettings["MaxExpressionLoopCount"]);
            }
        }

        /// <summary>
        /// Gets the length of the jobs pool
        /// </summary>
        public static int JobsPoolLenght
        {
            get
            {
                // The key keeps the spelling "JobsPoolLenght", so config files must use that exact
                // spelling.
                return int.Parse(ConfigurationManager.AppSettings["JobsPoolLenght"]);
            }
        }

        /// <summary>
        /// Gets the maximum number of jobs a single tenant can run
        /// </summary>
        public static int JobsPerTenant
        {
            get
            {
                // Read from the key "TAJobsPerTenant", not "JobsPerTenant".
                return int.Parse(ConfigurationManager.AppSettings["TAJobsPerTenant"]);
            }
        }

        /// <summary>
        /// Gets the maximum number of threads that the Actions Execution Agent can run concurrently
        /// </summary>
        public static int TAMaxThreadsCount
        {
            get
            {
                return int.Parse(ConfigurationManager.AppSettings["TAMaxThreadsCount"]);
            }
        }

        /// <summary>
        /// Gets the priority time interval in minutes
        /// </summary>
        public static int PriorityTimeIntervalInMinutes
        {
            get
            {
                return int.Parse(ConfigurationManager.AppSettings["PriorityTimeIntervalInMinutes"]);
            }
        }

        /// <summary>
        /// Gets the maximum time period in hours to get the latest changes
        /// </summary>
        public static int MaxTimePeriodToGetLatestChangesInHours
        {
            get
            {
                // Read from the key "MaximumTimePeriodInHoursToGetLatestChanges"; the property
                // name is shorter.
                return int.Parse(ConfigurationManager.AppSettings["MaximumTimePeriodInHoursToGetLatestChanges"]);
            }
        }

        public static int LogThreadDiagnosticsIntervalInSeconds
        {
            get
            {
                // Sets how many seconds pass between logs of thread diagnostics. The key must hold
                // an integer.
                return int.Parse(ConfigurationManager.AppSettings["LogThreadsDiagnostics.Interval.Seconds"]);
            }
        }

        /// <summary>
        /// Gets the local storage folder disk path where the http trigger files are temporarily stored
        /// </summary>
        public static string HttpTriggerLocalStorageFilesPath
        {
            get
            {
                // String settings return null when the key is absent; nothing here throws.
                return ConfigurationManager.AppSettings["HttpTriggerLocalStorageFilesPath"];
            }
        }

        public static class AzureConfig
        {
            public static string StorageConnectionString
            {
                get
                {
                    return ConfigurationManager.AppSettings["AzureStorageConnectionString"];
                }
            }

            public static string StorageContainer
            {
                get
                {
                    return ConfigurationManager.AppSettings["AzureStorageContainer"];
                }
            }
        }

        public static class HttpTrigger
        {
            public static int MaxFilesPerRequest
            {
                get
                {
                    // The HttpTrigger limits are integers, with sizes given in MB. A missing or
                    // non-numeric value throws on read.
                    return int.Parse(ConfigurationManager.AppSettings["HttpTrigger.MaxFilesPerRequest"]);
                }
            }

            public static int MaxFileSizeMB
            {
                get
                {
                    return int.Parse(ConfigurationManager.AppSettings["HttpTrigger.MaxFileSizeMB"]);
                }
            }

            public static int MaxTotalFilesSizeMB
            {
                get
                {
                    return int.Parse(ConfigurationManager.AppSettings["HttpTrigger.MaxTotalFilesSizeMB"]);
                }
            }

            public static int MaxBodySizeMB
            {
                get
                {
                    return int.Parse(ConfigurationManager.AppSettings["HttpTrigger.MaxBodySizeMB"]);
                }
            }
        }

        /// <summary>
        /// Reference to SharePoint app configuration keys
        /// </summary>
        public static class SharePointApp
        {
            public static string ClientId
            {
                get
                {
                    return ConfigurationManager.AppSettings["SPApp.ClientId"];
                }
            }

            /// <summary>
            /// Reads and resolves the issuer id
            /// </summary>
            /// <remarks>
            /// The returned issuer is based on the below settings:
            ///     SPApp.IssuerId : Leave it empty to refer to own client id automatically.
            /// </remarks>
            public static string IssuerId
            {
                // A blank or whitespace-only value counts as unset.
                get
                {
                    // Get issuer id
                    string issuerId = ConfigurationManager.AppSettings["SPApp.IssuerId"];
                    
                    // If an issuer id is specified
                    if (!string.IsNullOrWhiteSpace(issuerId))
                    {
                        return issuerId;
                    }

                    // Otherwise, use cliend id, same than issuer id
                    return ClientId;
                }
            }

            public static string CertificateThumbprint
            {
                get
                {
                    return ConfigurationManager.AppSettings["SPApp.CertificateThumbprint"];
                }
            }

            public static string Realm
            {
                get
                {
                    return ConfigurationManager.AppSettings["SPApp.Realm"];
                }
            }

            /// <summary>
            /// Gets if the app has been configured
            /// </summary>
            public static bool IsConfigured
            {
                get
                {
                    // Realm and IssuerId are not required for the app to count as configured.
                    return !string.IsNullOrWhiteSpace(ClientId) && !string.IsNullOrWhiteSpace(CertificateThumbprint);
                }
            }

            /// <summary>
            /// Gets the app configuration warning if not configured
            /// </summary>
            public static string ConfigurationWarning
            {
                // Returns null when configured; otherwise it lists the missing keys. With both
                // missing, the text reads "configure SPApp.ClientId, SPApp.CertificateThumbprint
                // values".
                get
                {
                    // If the app is configured, return
                    if (IsConfigured)
                    {
                        return null;
                    }

                    // Build core part of the warning message
                    var missingConfigurations = new System.Collections.Generic.List<string>();
                    if (string.IsNullOrWhiteSpace(ClientId))
                    {
                        missingConfigurations.Add("SPApp.ClientId");
                    }

                    if (string.IsNullOrWhiteSpace(CertificateThumbprint))
                    {
                        missingConfigurations.Add("SPApp.CertificateThumbprint");
                    }

                    return "SharePoint app unregistered; your company may not allow use of the service. "
                        + "In <appsettings> in Web.config, configure "
                        + string.Join(", ", missingConfigurations) + (missingConfigurations.Count == 1 ? " value" : " values")
                        + ", with values obtained after registering the SharePoint app.";
                }
            }
        }
    }
}
