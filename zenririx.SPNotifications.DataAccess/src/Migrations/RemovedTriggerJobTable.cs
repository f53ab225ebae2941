/*
 * Replaces the TriggerActions table with an integer Status column on ScheduledActions. Up removes
 * the foreign key and index before it drops the table. Down recreates the table and then its index
 * and key, in the opposite order.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemovedTriggerJobTable : DbMigration
    {
        public override void Up()
        {
            // The key and index are removed explicitly before DropTable, which mirrors Down, where
            // they are recreated after the table.
            DropForeignKey("dbo.TriggerActions", "ScheduledActionId", "dbo.ScheduledActions");
            DropIndex("dbo.TriggerActions", new[] { "ScheduledActionId" });
            AddColumn("dbo.ScheduledActions", "Status", c => c.Int(nullable: false));
            DropTable("dbo.TriggerActions");
        }
        
        public override void Down()
        {
            // Down rebuilds only the table's schema. Rows deleted in Up are not restored, and the
            // Status column is dropped together with its values.
            CreateTable(
                "dbo.TriggerActions",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        CustomerId = c.Guid(nullable: false),
                        ScheduledActionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            DropColumn("dbo.ScheduledActions", "Status");
            CreateIndex("dbo.TriggerActions", "ScheduledActionId");
            // The foreign key is added last, after the table and its ScheduledActionId column
            // exist.
            AddForeignKey("dbo.TriggerActions", "ScheduledActionId", "dbo.ScheduledActions", "Id");
        }
    }
}
