namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class MakeHistoryDateTimeNullableInSATAExecutionConfigTables : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MakeHistoryDateTimeNullableInSATAExecutionConfigTables));
        
        string IMigrationMetadata.Id
        {
            get { return "202112101334130_MakeHistoryDateTimeNullableInSATAExecutionConfigTables"; }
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
            DropIndex("dbo.ScheduledActionHistories", new[] { "HistoryDateTime" });
            DropIndex("dbo.TriggeredActionHistories", new[] { "HistoryDateTime" });
            AlterColumn("dbo.ScheduledActionHistories", "HistoryDateTime", c => c.DateTime());
            AlterColumn("dbo.TriggeredActionHistories", "HistoryDateTime", c => c.DateTime());
            CreateIndex("dbo.ScheduledActionHistories", "HistoryDateTime");
            CreateIndex("dbo.TriggeredActionHistories", "HistoryDateTime");
        }
        
        public override void Down()
        {
            DropIndex("dbo.TriggeredActionHistories", new[] { "HistoryDateTime" });
            DropIndex("dbo.ScheduledActionHistories", new[] { "HistoryDateTime" });
            AlterColumn("dbo.TriggeredActionHistories", "HistoryDateTime", c => c.DateTime(nullable: false));
            AlterColumn("dbo.ScheduledActionHistories", "HistoryDateTime", c => c.DateTime(nullable: false));
            CreateIndex("dbo.TriggeredActionHistories", "HistoryDateTime");
            CreateIndex("dbo.ScheduledActionHistories", "HistoryDateTime");
        }
    }
}
