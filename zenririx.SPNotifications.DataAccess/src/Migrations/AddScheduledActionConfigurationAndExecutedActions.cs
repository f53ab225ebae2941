/*
 * Creates the tables for scheduled actions, trigger actions and the results of executed actions,
 * and drops them on rollback. Each executed action row points to one trigger action through a
 * foreign key with cascading delete, so removing a trigger action removes its results. Down must
 * undo that link before dropping any table.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddScheduledActionConfigurationAndExecutedActions : DbMigration
    {
        public override void Up()
        {
            // Id is a server-generated integer, and TriggerActionId, the link to the trigger
            // action, is backed by its own index.
            CreateTable(
                "dbo.ExecutedActions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Result = c.String(nullable: false),
                        ResultMessage = c.String(),
                        TriggerActionId = c.Int(nullable: false),
                        ErrorMessage = c.String(),
                        StatusGuid = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TriggerActions", t => t.TriggerActionId, cascadeDelete: true)
                .Index(t => t.TriggerActionId);
            
            // The Guid key has no identity or default here, so inserts must supply it;
            // ScheduledActionId and ScheduledActionQueueItemId are plain columns with no
            // constraint declared in this migration.
            CreateTable(
                "dbo.TriggerActions",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        ScheduledActionId = c.Guid(nullable: false),
                        ScheduledActionQueueItemId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // ModifiedByWindowsIdentity is required and capped at 150 characters, while the full
            // name is optional and capped at 256.
            CreateTable(
                "dbo.ScheduledActions",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Name = c.String(nullable: false),
                        Description = c.String(),
                        Cron = c.String(nullable: false),
                        Modified = c.DateTime(nullable: false),
                        ModifiedByWindowsIdentity = c.String(nullable: false, maxLength: 150),
                        ModifiedByWindowsIdentityFullName = c.String(maxLength: 256),
                        VersionGuid = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            // The foreign key goes first, since SQL Server will not drop TriggerActions while
            // ExecutedActions still references it.
            DropForeignKey("dbo.ExecutedActions", "TriggerActionId", "dbo.TriggerActions");
            DropIndex("dbo.ExecutedActions", new[] { "TriggerActionId" });
            DropTable("dbo.ScheduledActions");
            DropTable("dbo.TriggerActions");
            DropTable("dbo.ExecutedActions");
        }
    }
}
