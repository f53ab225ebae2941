/*
 * Makes three dbo.ScheduledActionHistories columns nullable: TriggeredManually, ExecutedActionName
 * and ListItemDisplayName. Down makes them required again in reverse order.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangesToScheduledActionHistory : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.ScheduledActionHistories", "TriggeredManually", c => c.Boolean());
            AlterColumn("dbo.ScheduledActionHistories", "ExecutedActionName", c => c.String());
            AlterColumn("dbo.ScheduledActionHistories", "ListItemDisplayName", c => c.String());
        }
        
        public override void Down()
        {
            // Making the columns required again succeeds only if no row holds a null in any of
            // them at that point.
            AlterColumn("dbo.ScheduledActionHistories", "ListItemDisplayName", c => c.String(nullable: false));
            AlterColumn("dbo.ScheduledActionHistories", "ExecutedActionName", c => c.String(nullable: false));
            AlterColumn("dbo.ScheduledActionHistories", "TriggeredManually", c => c.Boolean(nullable: false));
        }
    }
}
