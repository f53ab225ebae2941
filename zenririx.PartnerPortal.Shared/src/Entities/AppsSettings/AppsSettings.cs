/*
 * Settings entities stored as JSON. AppsSettings carries solution data and a list of per-app
 * entries, and converts itself to and from JSON with Newtonsoft.Json default settings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace zenririx.PartnerPortal.Shared.Entities.AppsSettings
{
    public class AppSettings
    {
        public string AppUniqueName { get; set; }
        public string FilesBasePath { get; set; }
        public string Version { get; set; }
        public string LicenseServiceUrl { get; set; }
        public bool? IsActive { get; set; }

    }

    public class AppsSettings
    {
        public SolutionData Data { get; set; }
        private List<AppSettings> _appsSettings;
        public List<AppSettings> AppSettings
        {
            get
            {
                // Created on first read, so callers and Serialize always get a list, never null;
                // an unset list is written as [].
                if (_appsSettings == null)
                {
                    _appsSettings = new List<AppSettings>();
                }
                return _appsSettings;
            }
            set
            {
                _appsSettings = value;
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static AppsSettings Deserialize(string strAppsSettings)
        {
            AppsSettings appsSettings = null;
            // Null or empty input returns null without calling the deserializer, so callers must
            // check the result.
            if (!string.IsNullOrEmpty(strAppsSettings))
            {
                appsSettings = JsonConvert.DeserializeObject<AppsSettings>(strAppsSettings);
            }

            return appsSettings;
        }
    }

    public class SolutionData
    {
        public string TenantId { get; set; }
        public string Sign { get; set; }
    }
}
