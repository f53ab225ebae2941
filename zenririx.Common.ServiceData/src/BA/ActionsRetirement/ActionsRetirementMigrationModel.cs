/*
 * Request body posted by ActionsRetirementService.MigrateActionsRetirement, naming the solution
 * and the web URL to migrate.
 */
namespace zenririx.Common.ServiceData.BA.ActionsRetirement
{
    using System;
    public class ActionsRetirementMigrationModel
    {
        public ActionsRetirementMigrationModel()
        {
        }

        public Guid SolutionId { get; set; }
        public string WebUrl { get; set; }
    }
}
