/*
 * Creates the dbo.ScheduledActionHistories table, keyed by a Guid Id and linked to
 * dbo.ScheduledActions through ScheduledActionId, and Down removes it again.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedScheduledActionHistory : DbMigration
    {
        public override void Up()
        {
            // Every column except Log is required. The foreign key uses cascade delete, so
            // deleting a scheduled action also deletes its history rows. The index is on
            // ScheduledActionId, the column the foreign key uses.
            CreateTable(
                "dbo.ScheduledActionHistories",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        ScheduledActionId = c.Guid(nullable: false),
                        TriggeredManually = c.Boolean(nullable: false),
                        ExecutedActionName = c.String(nullable: false),
                        ListItemDisplayName = c.String(nullable: false),
                        ListItemUrl = c.String(nullable: false),
                        Status = c.Int(nullable: false),
                        Result = c.Int(nullable: false),
                        Log = c.String(),
                        Timestamp = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ScheduledActions", t => t.ScheduledActionId, cascadeDelete: true)
                .Index(t => t.ScheduledActionId);
            
        }
        
        public override void Down()
        {
            // Up's steps are reversed in the opposite order: first the constraint, then the index,
            // then the table.
            DropForeignKey("dbo.ScheduledActionHistories", "ScheduledActionId", "dbo.ScheduledActions");
            DropIndex("dbo.ScheduledActionHistories", new[] { "ScheduledActionId" });
            DropTable("dbo.ScheduledActionHistories");
        }
    }
}
