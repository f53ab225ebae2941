/*
 * Identifies a scheduled action by its own Guid and the Guid of its solution.
 */
using System;

namespace zenririx.Common.ServiceData.BA.ScheduledActions
{
    public class ScheduledActionReferenceDTO
    {
        public ScheduledActionReferenceDTO()
        {

        }
        public Guid SolutionId { get; set; }
        public Guid Id { get; set; }
    }
}
