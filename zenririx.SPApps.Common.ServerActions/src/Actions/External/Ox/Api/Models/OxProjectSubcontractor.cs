/*
 * Describes one subcontractor entry in an Ox project's JSON, using lower-case keys. The action
 * matches entries by Name and merges the other fields into them.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox.Api.Models
{
    public class OxProjectSubcontractor
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("crew")]
        public string Crew { get; set; }
        
        [JsonProperty("salutation")]
        public string Salutation { get; set; }

        [JsonProperty("contract")]
        public string Contract { get; set; }

        [JsonProperty("area")]
        public string Area { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }
        
        /// <summary>
        /// ContactPerson is read from and written to the JSON key "attr".
        /// </summary>
        [JsonProperty("attr")]
        public string ContactPerson { get; set; }


    }
}
