/*
 * A record together with its download and edit counters, on top of the shared fields from
 * RecordItemDTO.
 */
using zenririx.SPApps.Common.ServerAPI;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Models
{
    public class RecordDTO : RecordItemDTO
    {
        public int downloadsCount { get; set; }
        public int editCount { get; set; }
    }
}
