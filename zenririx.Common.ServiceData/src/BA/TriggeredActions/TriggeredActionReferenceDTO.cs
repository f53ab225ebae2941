/*
 * Identifies a triggered action by an integer id within a solution given by Guid.
 */
using System;

namespace zenririx.Common.ServiceData.BA.TriggeredActions
{
    public class TriggeredActionReferenceDTO
    {
        public TriggeredActionReferenceDTO()
        {

        }
        public Guid SolutionId { get; set; }
        public int Id { get; set; }

    }
}
