/*
 * Describes the project document that the action parses from GetProject and passes to
 * UpdateProject. It holds the id, name, services, users and subcontractors under lower-case JSON
 * keys.
 */
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions.External.Ox.Api.Models;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.External.Ox.Api
{
    public class OxProject
    {
        [JsonProperty("id")]
        public string ProjectId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("services")]
        public string[] Services { get; set; }

        [JsonProperty("users")]
        public List<OxProjectUser> Users { get; set; }

        [JsonProperty("subcontractors")]
        public List<OxProjectSubcontractor> Subcontractors { get; set; }
    }
}
