/*
 * Describes one user entry in an Ox project's JSON: email, name, phone and role under lower-case
 * keys.
 */
using Newtonsoft.Json;

namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox.Api.Models
{
    public class OxProjectUser
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }
    }
}
