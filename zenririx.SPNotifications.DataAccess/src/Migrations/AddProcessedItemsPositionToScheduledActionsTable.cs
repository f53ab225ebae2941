namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddProcessedItemsPositionToScheduledActionsTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddProcessedItemsPositionToScheduledActionsTable));
        
        string IMigrationMetadata.Id
        {
            get { return "202112101106355_AddProcessedItemsPositionToScheduledActionsTable"; }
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
            AddColumn("dbo.ScheduledActions", "ProcessedItemPosition", c => c.Int());
            CreateIndex("dbo.ScheduledActions", "ProcessedItemPosition");
        }
        
        public override void Down()
        {
            DropIndex("dbo.ScheduledActions", new[] { "ProcessedItemPosition" });
            DropColumn("dbo.ScheduledActions", "ProcessedItemPosition");
        }
    }
}
