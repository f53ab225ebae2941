/*
 * Adds a required integer FailureCount column to dbo.ScheduledActions, and Down drops it along
 * with any stored counts.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddedFailureCountColumnToSheduledAction : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ScheduledActions", "FailureCount", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ScheduledActions", "FailureCount");
        }
    }
}
