/*
 * Fields of a tag definition. TagOutput.SetupFromDTO copies all five of them into its own
 * properties.
 */
using System;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Models
{
    public class TagDTO
    {
        public int id { get; set; }
        public string name { get; set; }
        public int type { get; set; }
        public int valueType { get; set; }
        public DateTime? createdAt { get; set; }

    }
}
