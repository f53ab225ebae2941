/*
 * Gives Newtonsoft JSON names to a configuration record with a key, a domain, two connection
 * strings and a numeric modification stamp.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerUtilities.WebJobsConfiguration
{
    public class ConfigurationModel
    {
        /// <summary>
        /// The JSON field "id" fills ApiKey.
        /// </summary>
        [JsonProperty("id")]
        public string ApiKey {get;set;}

        [JsonProperty("domain")]
        public string Domain {get;set;}

        [JsonProperty("jobConnection")]
        public string WebJobConnectionString {get;set;}

        [JsonProperty("dbConnection")]
        public string DbConnectionString {get;set;}

        /// <summary>
        /// The stamp is kept as a raw long, and its unit is left to the caller.
        /// </summary>
        [JsonProperty("modified")]
        public long ModifiedDate {get;set;}
    }
}
