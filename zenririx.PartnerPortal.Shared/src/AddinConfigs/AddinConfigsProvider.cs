/*
 * Keeps a fixed, in-memory table of six add-in entries and answers lookups by unique name, matched
 * case-insensitively. Every public method goes through GetAddinConfigData. The other methods turn
 * a missing entry into a fallback: "Unknown", an empty version or null. IsVersionSupported
 * compares a caller's version with the entry's minimum using System.Version. Entries are shared
 * objects with public setters, so a caller that edits a returned entry changes it for every later
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.AddinConfigs
{
    public static class AddinConfigsProvider
    {

        /// <summary>
        /// The two SPfx entries have no server API assembly, and only the skyForms entry carries
        /// AdditionalData.
        /// </summary>
        private static readonly AddinConfigData[] Configs =
        {
            new AddinConfigData
            {
                AppUniqueName = "RichForms",
                AppDisplayName = "Rich Forms",
                AddinType = AddinType.SPApp,
                MinSupportedVersion = "4.0.0",
                ServerAPIAssemblyName = "zenririx.SPApps.RichForms.ServerAPI"
            },
            new AddinConfigData
            {
                AppUniqueName = "zenririxListViewSearch",
                AppDisplayName = "List View Search",
                AddinType = AddinType.SPApp,
                MinSupportedVersion = "2.0.0",
                ServerAPIAssemblyName = "zenririx.SPApps.ListViewSearch.ServerAPI"
            },
            new AddinConfigData
            {
                AppUniqueName = "zenririxActionLinks",
                AppDisplayName = "Action Links",
                AddinType = AddinType.SPApp,
                MinSupportedVersion = "2.0.0",
                ServerAPIAssemblyName = "zenririx.SPApps.ActionLinks.ServerAPI"
            },
            new AddinConfigData
            {
                AppUniqueName = "zenririxDocumentGenerator",
                AppDisplayName = "Document Generator",                
                AddinType = AddinType.SPApp,
                MinSupportedVersion = "2.0.0",
                ServerAPIAssemblyName = "zenririx.DocumentGenerator"
            },
            new AddinConfigData
            {
                AppUniqueName = "zenririxCommandActions",
                AppDisplayName = "List Actions / Action Buttons",
                AddinType = AddinType.SPfx,
                MinSupportedVersion = "1.3.93",
            },
            new AddinConfigData
            {
                AppUniqueName = "skyForms",
                AppDisplayName = "Modern Forms",
                AddinType = AddinType.SPfx,
                MinSupportedVersion = "1.3.93",
                AdditionalData = new Dictionary<string, object>
                {
                   { "aiBotPreviewMinSupportedVersion", "1.3.40" }
                }
            }
        };

        /// <summary>
        /// Returns "Unknown" both for an unlisted name and for null, since no entry's AppUniqueName
        /// is null.
        /// </summary>
        public static string GetAddinDisplayNameByUniqueName(string appUniqueName)
        {
            var addinConfigData = GetAddinConfigData(appUniqueName);
            if (addinConfigData == null)
            {
                return "Unknown";
            }

            return addinConfigData.AppDisplayName;
        }

        public static AddinConfigData GetAddinConfigData(string appUniqueName)
        {
            // The match is ordinal and case-insensitive, so "richforms" finds the RichForms entry;
            // FirstOrDefault returns the first match, so a later duplicate name would never be
            // returned.
            var config = Configs.FirstOrDefault(a => String.Equals(a.AppUniqueName, appUniqueName, StringComparison.OrdinalIgnoreCase));
            return config;
        }

        /// <summary>
        /// Returns an empty string for an unknown add-in, which IsVersionSupported treats as having
        /// no minimum.
        /// </summary>
        public static string GetAddinMinSupportedVersion(string appUniqueName)
        {
            var minSupportedVersion = "";
            var addinConfigData = GetAddinConfigData(appUniqueName);
            if (addinConfigData != null)
            {
                minSupportedVersion = addinConfigData.MinSupportedVersion;
            }

            return minSupportedVersion;
        }

        /// <summary>
        /// Returns the entry's own dictionary rather than a copy, and null both for an unknown
        /// add-in and for every entry except skyForms.
        /// </summary>
        public static Dictionary<string, object> GetAdditionalData(string appUniqueName)
        {
            Dictionary<string, object> additionalData = null;
            var addinConfigData = GetAddinConfigData(appUniqueName);
            if (addinConfigData != null)
            {
                additionalData = addinConfigData.AdditionalData;
            }

            return additionalData;
        }

        /// <summary>
        /// Defaults to supported when either version is missing. Otherwise Version compares part by
        /// part numerically: "1.3.100" against a minimum of "1.3.93" is supported, and "1.3.9" is
        /// not. A missing part ranks below zero, so "2.0" fails a "2.0.0" minimum, and a string
        /// that Version cannot parse throws.
        /// </summary>
        public static bool IsVersionSupported(string appUniqueName, string currentVersion)
        {
            bool isSupported = true;
            var minSupportedVersion = GetAddinMinSupportedVersion(appUniqueName);
            if (!String.IsNullOrEmpty(minSupportedVersion) && !String.IsNullOrEmpty(currentVersion))
            {
                var minSupportedVersionValue = new Version(minSupportedVersion);
                var currentVersionValue = new Version(currentVersion);
                isSupported = currentVersionValue.CompareTo(minSupportedVersionValue) >= 0;
            }

            return isSupported;
        }
    }

}
