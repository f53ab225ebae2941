/*
 * Schema migration that removes the two action-history tables, their indexes and the one foreign
 * key from TriggeredActionHistories to TriggeredActions. Down rebuilds the same schema. The EF6
 * migrations runner invokes Up and Down, ordering this migration by the Id in the designer half of
 * the partial class. Any rows in the dropped tables are lost, so Down restores only empty tables.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveScheduledAndTriggeredActionsHistoryTables : DbMigration
    {
        /// <summary>
        /// Drops the foreign key first, then every index, then the tables. This is the reverse of
        /// the order Down builds them in.
        /// </summary>
        public override void Up()
        {
            DropForeignKey("dbo.TriggeredActionHistories", "TriggeredActionId", "dbo.TriggeredActions");
            // ScheduledActionHistories has four indexes but no foreign key here, so only its
            // indexes are dropped before the table.
            DropIndex("dbo.ScheduledActionHistories", new[] { "ScheduledActionId" });
            DropIndex("dbo.ScheduledActionHistories", new[] { "AttemptNumber" });
            DropIndex("dbo.ScheduledActionHistories", new[] { "HistoryDateTime" });
            DropIndex("dbo.ScheduledActionHistories", new[] { "StartHistoryDateTime" });
            DropIndex("dbo.TriggeredActionHistories", new[] { "TriggeredActionId" });
            DropIndex("dbo.TriggeredActionHistories", new[] { "AttemptNumber" });
            DropIndex("dbo.TriggeredActionHistories", new[] { "HistoryDateTime" });
            DropIndex("dbo.TriggeredActionHistories", new[] { "StartHistoryDateTime" });
            // Rows in both tables are discarded, and nothing copies them elsewhere.
            DropTable("dbo.ScheduledActionHistories");
            DropTable("dbo.TriggeredActionHistories");
        }
        
        /// <summary>
        /// Recreates the tables with their former column shapes. Columns marked nullable: false
        /// become NOT NULL, and the rest allow NULL.
        /// </summary>
        public override void Down()
        {
            CreateTable(
                "dbo.TriggeredActionHistories",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        TriggeredActionId = c.Int(nullable: false),
                        Number = c.Int(nullable: false),
                        AttemptNumber = c.Int(nullable: false),
                        HistoryMessage = c.String(nullable: false),
                        ExceptionMessage = c.String(),
                        ExceptionStackTrace = c.String(),
                        ErrorCode = c.Int(),
                        HistoryType = c.Int(nullable: false),
                        HistoryDetails = c.String(),
                        HistoryDateTime = c.DateTime(),
                        StartHistoryDateTime = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id);
            
            // ScheduledActionId is a Guid while TriggeredActionId is an Int, and this table gets
            // no foreign key.
            CreateTable(
                "dbo.ScheduledActionHistories",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        ScheduledActionId = c.Guid(nullable: false),
                        Succeeded = c.Boolean(nullable: false),
                        AttemptNumber = c.Int(nullable: false),
                        HistoryMessage = c.String(nullable: false),
                        ExceptionMessage = c.String(),
                        ExceptionStackTrace = c.String(),
                        ErrorCode = c.Int(),
                        HistoryType = c.Int(nullable: false),
                        HistoryDetails = c.String(),
                        HistoryDateTime = c.DateTime(),
                        StartHistoryDateTime = c.DateTime(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Indexes are created only after both tables exist. Each is a single-column,
            // non-unique index matching one dropped in Up.
            CreateIndex("dbo.TriggeredActionHistories", "StartHistoryDateTime");
            CreateIndex("dbo.TriggeredActionHistories", "HistoryDateTime");
            CreateIndex("dbo.TriggeredActionHistories", "AttemptNumber");
            CreateIndex("dbo.TriggeredActionHistories", "TriggeredActionId");
            CreateIndex("dbo.ScheduledActionHistories", "StartHistoryDateTime");
            CreateIndex("dbo.ScheduledActionHistories", "HistoryDateTime");
            CreateIndex("dbo.ScheduledActionHistories", "AttemptNumber");
            CreateIndex("dbo.ScheduledActionHistories", "ScheduledActionId");
            // The foreign key comes last, once its table and column exist. With cascadeDelete,
            // deleting a TriggeredActions row also deletes its history rows.
            AddForeignKey("dbo.TriggeredActionHistories", "TriggeredActionId", "dbo.TriggeredActions", "Id", cascadeDelete: true);
        }
    }
}
