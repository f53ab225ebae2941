/*
 * Adds a nonclustered index on dbo.Actions keyed by IsDeleted then Status, with
 * CustomerIdentifier, FailureCount and Hash carried as included columns.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddNonClusteredIndexToActions : DbMigration
    {
        private const string IndexName = "IX_Actions_IsDeleted_Status";

        public override void Up()
        {
            Sql(
                $@"CREATE NONCLUSTERED INDEX [{IndexName}]
                               ON [dbo].[Actions]  ([IsDeleted], [Status]) INCLUDE ([CustomerIdentifier], [FailureCount], [Hash])");
        }

        public override void Down()
        {
            // Drops by the shared IndexName, so Up and Down stay in step.
            DropIndex("dbo.Actions", IndexName);
        }
    }
}
