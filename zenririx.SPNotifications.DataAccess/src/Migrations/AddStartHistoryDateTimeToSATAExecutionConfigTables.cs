/*
 * Adds an indexed StartHistoryDateTime column to both the scheduled and triggered action history
 * tables, and Down removes them again.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddStartHistoryDateTimeToSATAExecutionConfigTables : DbMigration
    {
        public override void Up()
        {
            // Without nullable: false the column is nullable, so rows already in the table get
            // NULL.
            AddColumn("dbo.ScheduledActionHistories", "StartHistoryDateTime", c => c.DateTime());
            AddColumn("dbo.TriggeredActionHistories", "StartHistoryDateTime", c => c.DateTime());
            CreateIndex("dbo.ScheduledActionHistories", "StartHistoryDateTime");
            CreateIndex("dbo.TriggeredActionHistories", "StartHistoryDateTime");
        }
        
        public override void Down()
        {
            // Indexes are dropped first, since SQL Server won't drop a column that an index still
            // uses.
            DropIndex("dbo.TriggeredActionHistories", new[] { "StartHistoryDateTime" });
            DropIndex("dbo.ScheduledActionHistories", new[] { "StartHistoryDateTime" });
            DropColumn("dbo.TriggeredActionHistories", "StartHistoryDateTime");
            DropColumn("dbo.ScheduledActionHistories", "StartHistoryDateTime");
        }
    }
}
