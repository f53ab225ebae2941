/*
 * Drops the indexed ExecutionTime column from both action history tables; Down puts back empty
 * columns and their indexes.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DeleteExecutionTimeColumnFromHistory : DbMigration
    {
        public override void Up()
        {
            // Each index is dropped before its column, since SQL Server won't drop a column that
            // an index still covers.
            DropIndex("dbo.ScheduledActionHistories", new[] { "ExecutionTime" });
            DropIndex("dbo.TriggeredActionHistories", new[] { "ExecutionTime" });
            DropColumn("dbo.ScheduledActionHistories", "ExecutionTime");
            DropColumn("dbo.TriggeredActionHistories", "ExecutionTime");
        }
        
        public override void Down()
        {
            // Restored as nullable float. The values removed by Up are gone, so every row gets
            // NULL.
            AddColumn("dbo.TriggeredActionHistories", "ExecutionTime", c => c.Double());
            AddColumn("dbo.ScheduledActionHistories", "ExecutionTime", c => c.Double());
            CreateIndex("dbo.TriggeredActionHistories", "ExecutionTime");
            CreateIndex("dbo.ScheduledActionHistories", "ExecutionTime");
        }
    }
}
