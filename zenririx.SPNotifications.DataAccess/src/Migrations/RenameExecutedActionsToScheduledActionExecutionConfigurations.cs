/*
 * Renames table dbo.ExecutedActions to ScheduledActionExecutingConfigurations, and renames it back
 * on rollback; only the name changes, so existing rows and columns carry over.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RenameExecutedActionsToScheduledActionExecutionConfigurations : DbMigration
    {
        public override void Up()
        {
            RenameTable(name: "dbo.ExecutedActions", newName: "ScheduledActionExecutingConfigurations");
            
        }
        
        public override void Down()
        {
            RenameTable(name: "dbo.ScheduledActionExecutingConfigurations",  newName: "ExecutedActions");
        }
    }
}
