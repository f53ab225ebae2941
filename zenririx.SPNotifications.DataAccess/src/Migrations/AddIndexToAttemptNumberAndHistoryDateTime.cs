namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddIndexToAttemptNumberAndHistoryDateTime : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddIndexToAttemptNumberAndHistoryDateTime));
        
        string IMigrationMetadata.Id
        {
            get { return "202112071705255_AddIndexToAttemptNumberAndHistoryDateTime"; }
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
            CreateIndex("dbo.ScheduledActionHistories", "AttemptNumber");
            CreateIndex("dbo.ScheduledActionHistories", "HistoryDateTime");
            CreateIndex("dbo.TriggeredActionHistories", "AttemptNumber");
            CreateIndex("dbo.TriggeredActionHistories", "HistoryDateTime");
        }
        
        public override void Down()
        {
            DropIndex("dbo.TriggeredActionHistories", new[] { "HistoryDateTime" });
            DropIndex("dbo.TriggeredActionHistories", new[] { "AttemptNumber" });
            DropIndex("dbo.ScheduledActionHistories", new[] { "HistoryDateTime" });
            DropIndex("dbo.ScheduledActionHistories", new[] { "AttemptNumber" });
        }
    }
}
