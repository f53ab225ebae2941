/*
 * Data shapes for the action retirement API: a result per key with retirement, migration and error
 * flags, the resources for an approval link, and the request body that starts a migration.
 */
namespace zenririx.Common.ServiceData.BA.ActionsRetirement
{
    public class ActionRetirementResultDTO
    {
        /// <summary>
        /// A new result starts with no error and an empty error text rather than null.
        /// </summary>
        public ActionRetirementResultDTO()
        {
            HasError = false;
            Error = string.Empty;
        }

        public string Key { get; set; }

        public bool HasRetiredAction { get; set; }

        public bool Migrated { get; set; }

        public bool HasError { get; set; }

        public string Error { get; set; }
    }

    public class ActionsRetirementApproveResources
    {
        public ActionsRetirementApproveResources() { }

        public string ActionAlias { get; set; }

        public string ApproveLink { get; set; }

        public string DisplayName { get; set; }
    }

    public class ActionsRetirementMigrationModel
    {
        public ActionsRetirementMigrationModel() { }

        public System.Guid SolutionId { get; set; }

        public string WebUrl { get; set; }
    }
}
