/*
 * Limits WebUrl to 256 characters in the TriggeredActions and ScheduledActions tables and indexes
 * TenantId and WebUrl in both tables. Down undoes these steps in reverse order.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IndexedTenantIdAndWebUrlForSATA : DbMigration
    {
        public override void Up()
        {
            // The length limit is set before the indexes are created. Shortening the column fails
            // on any existing row whose WebUrl is longer than 256 characters.
            AlterColumn("dbo.TriggeredActions", "WebUrl", c => c.String(nullable: false, maxLength: 256));
            AlterColumn("dbo.ScheduledActions", "WebUrl", c => c.String(nullable: false, maxLength: 256));
            CreateIndex("dbo.TriggeredActions", "TenantId");
            CreateIndex("dbo.TriggeredActions", "WebUrl");
            CreateIndex("dbo.ScheduledActions", "TenantId");
            CreateIndex("dbo.ScheduledActions", "WebUrl");
        }
        
        public override void Down()
        {
            // The indexes are dropped before the columns are widened again, because an indexed
            // column generally cannot be altered while its index exists.
            DropIndex("dbo.ScheduledActions", new[] { "WebUrl" });
            DropIndex("dbo.ScheduledActions", new[] { "TenantId" });
            DropIndex("dbo.TriggeredActions", new[] { "WebUrl" });
            DropIndex("dbo.TriggeredActions", new[] { "TenantId" });
            AlterColumn("dbo.ScheduledActions", "WebUrl", c => c.String(nullable: false));
            AlterColumn("dbo.TriggeredActions", "WebUrl", c => c.String(nullable: false));
        }
    }
}
