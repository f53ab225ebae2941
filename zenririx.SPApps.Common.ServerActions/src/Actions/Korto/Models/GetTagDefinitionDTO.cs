/*
 * Shape of a response that lists tag definitions: the total count and the returned TagDTO items.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Models
{
    public class GetTagDefinitionDTO
    {        
        public int totalItems { get; set; }
        public List<TagDTO> data { get; set; }

    }
}
