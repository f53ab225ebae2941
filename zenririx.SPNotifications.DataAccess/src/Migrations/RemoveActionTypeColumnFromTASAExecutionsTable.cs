/*
 * Drops the ActionType column from both action executing configuration tables.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveActionTypeColumnFromTASAExecutionsTable : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.ScheduledActionExecutingConfigurations", "ActionType");
            DropColumn("dbo.TriggeredActionExecutingConfigurations", "ActionType");
        }
        
        /// <summary>
        /// Rollback re-creates the columns as required integers but cannot restore their values;
        /// existing rows get 0 instead.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.TriggeredActionExecutingConfigurations", "ActionType", c => c.Int(nullable: false));
            AddColumn("dbo.ScheduledActionExecutingConfigurations", "ActionType", c => c.Int(nullable: false));
        }
    }
}
