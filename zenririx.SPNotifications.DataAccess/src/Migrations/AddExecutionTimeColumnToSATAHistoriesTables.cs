namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddExecutionTimeColumnToSATAHistoriesTables : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddExecutionTimeColumnToSATAHistoriesTables));
        
        string IMigrationMetadata.Id
        {
            get { return "202112091233241_AddExecutionTimeColumnToSATAHistoriesTables"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.ScheduledActionHistories", "ExecutionTime", c => c.Double());
            AddColumn("dbo.TriggeredActionHistories", "ExecutionTime", c => c.Double());
            CreateIndex("dbo.ScheduledActionHistories", "ExecutionTime");
            CreateIndex("dbo.TriggeredActionHistories", "ExecutionTime");
        }
        
        public override void Down()
        {
            DropIndex("dbo.TriggeredActionHistories", new[] { "ExecutionTime" });
            DropIndex("dbo.ScheduledActionHistories", new[] { "ExecutionTime" });
            DropColumn("dbo.TriggeredActionHistories", "ExecutionTime");
            DropColumn("dbo.ScheduledActionHistories", "ExecutionTime");
        }
    }
}
