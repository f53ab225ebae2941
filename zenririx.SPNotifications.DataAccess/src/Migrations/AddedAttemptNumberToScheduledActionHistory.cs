/*
 * Adds a required integer AttemptNumber column to dbo.ScheduledActionHistories and makes
 * TriggeredManually required again. Down undoes both steps in the opposite order.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedAttemptNumberToScheduledActionHistory : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ScheduledActionHistories", "AttemptNumber", c => c.Int(nullable: false));
            // This succeeds only if no existing row holds a null TriggeredManually.
            AlterColumn("dbo.ScheduledActionHistories", "TriggeredManually", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.ScheduledActionHistories", "TriggeredManually", c => c.Boolean());
            DropColumn("dbo.ScheduledActionHistories", "AttemptNumber");
        }
    }
}
