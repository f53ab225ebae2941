/*
 * Adds two history-log tables, one for scheduled actions and one for triggered actions, where each
 * row records a single execution attempt: which handler ran, the attempt number, start and finish
 * times, durations and free-form log text. Each row links to its parent action with cascade
 * delete. Entity Framework's migrator runs Up to apply the change and Down to revert it.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class CreateHistoryLogsTables : DbMigration
    {
        public override void Up()
        {
            // The key is a Guid that the database generates. FinishTime and ExecutionTime are
            // nullable, so a row can be written before the attempt ends. Deleting a
            // ScheduledActions row also deletes its log rows.
            CreateTable(
                "dbo.SAHistoryLogs",
                c => new
                    {
                        Id = c.Guid(nullable: false, identity: true),
                        ScheduledActionId = c.Guid(nullable: false),
                        ActionHandlerTypeName = c.String(nullable: false),
                        AttemptNumber = c.Int(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        FinishTime = c.DateTime(),
                        ExecutionTime = c.Int(),
                        AttemptDurationMilliseconds = c.Int(nullable: false),
                        Log = c.String(),
                        IsDeleted = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ScheduledActions", t => t.ScheduledActionId, cascadeDelete: true)
                .Index(t => t.AttemptNumber)
                .Index(t => t.StartTime)
                .Index(t => t.FinishTime)
                .Index(t => t.ExecutionTime)
                .Index(t => t.ScheduledActionId);
            
            // Same shape as SAHistoryLogs except for two columns: the parent key is an int,
            // matching the TriggeredActions key type, and a required integer Status takes the
            // place of IsDeleted.
            CreateTable(
                "dbo.TAHistoryLogs",
                c => new
                    {
                        Id = c.Guid(nullable: false, identity: true),
                        TriggeredActionId = c.Int(nullable: false),
                        ActionHandlerTypeName = c.String(nullable: false),
                        AttemptNumber = c.Int(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        FinishTime = c.DateTime(),
                        ExecutionTime = c.Int(),
                        AttemptDurationMilliseconds = c.Int(nullable: false),
                        Log = c.String(),
                        Status = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TriggeredActions", t => t.TriggeredActionId, cascadeDelete: true)
                .Index(t => t.AttemptNumber)
                .Index(t => t.StartTime)
                .Index(t => t.FinishTime)
                .Index(t => t.ExecutionTime)
                .Index(t => t.TriggeredActionId);
            
        }
        
        /// <summary>
        /// Undoes Up step by step in reverse, so running Up then Down leaves the schema as it was
        /// before.
        /// </summary>
        public override void Down()
        {
            // Foreign keys are removed first, while both parent and child tables still exist.
            DropForeignKey("dbo.TAHistoryLogs", "TriggeredActionId", "dbo.TriggeredActions");
            DropForeignKey("dbo.SAHistoryLogs", "ScheduledActionId", "dbo.ScheduledActions");
            // Each index is named by its column list, which must match the columns indexed in Up.
            DropIndex("dbo.TAHistoryLogs", new[] { "TriggeredActionId" });
            DropIndex("dbo.TAHistoryLogs", new[] { "ExecutionTime" });
            DropIndex("dbo.TAHistoryLogs", new[] { "FinishTime" });
            DropIndex("dbo.TAHistoryLogs", new[] { "StartTime" });
            DropIndex("dbo.TAHistoryLogs", new[] { "AttemptNumber" });
            DropIndex("dbo.SAHistoryLogs", new[] { "ScheduledActionId" });
            DropIndex("dbo.SAHistoryLogs", new[] { "ExecutionTime" });
            DropIndex("dbo.SAHistoryLogs", new[] { "FinishTime" });
            DropIndex("dbo.SAHistoryLogs", new[] { "StartTime" });
            DropIndex("dbo.SAHistoryLogs", new[] { "AttemptNumber" });
            // The tables are dropped last, once nothing else depends on them.
            DropTable("dbo.TAHistoryLogs");
            DropTable("dbo.SAHistoryLogs");
        }
    }
}
