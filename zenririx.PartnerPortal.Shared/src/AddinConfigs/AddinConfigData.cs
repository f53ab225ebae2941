/*
 * Plain data record for one add-in entry in the provider's fixed table, which hands these same
 * instances back to callers.
 */
using System.Collections.Generic;

namespace zenririx.PartnerPortal.Shared.AddinConfigs
{
    public class AddinConfigData
    {
        public AddinConfigData()
        {
            
        }
        public string AppUniqueName { get; set; }
        public string AppDisplayName { get; set; }
        public string MinSupportedVersion { get; set; }
        public AddinType AddinType { get; set; }
        public string ServerAPIAssemblyName { get; set; }
        /// <summary>
        /// Left null by every entry except skyForms.
        /// </summary>
        public Dictionary<string, object> AdditionalData { get; set; }
    }    
}
