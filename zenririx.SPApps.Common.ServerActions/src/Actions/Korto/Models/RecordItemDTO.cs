/*
 * Holds the fields that records and versions share. RecordOutput.SetupFromDTO copies them into its
 * own properties.
 */
using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Models
{
    public class RecordItemDTO
    {
        private List<TagValueDTO> _tags;

        public int id { get; set; }
        public string name { get; set; }
        public double version { get; set; }
        public string actor { get; set; }
        public DateTime? createdAt { get; set; }
        public string createdBy { get; set; }
        public string externalId { get; set; }
        public List<TagValueDTO> tags
        {
            // Creates an empty list on first read, so reading tags never returns null, even after
            // it has been set to null.
            get { return _tags ?? (_tags = new List<TagValueDTO>()); }
            set { _tags = value; }
        }

    }
}
