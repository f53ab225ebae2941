/*
 * Pairs a list URL with the numeric item IDs of one archive source.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateArchive
{
    internal class GenerateArchiveSourceData
    {
        public string ListUrl { get; set; }

        public List<int> ItemIds { get; set; }
    }
}
