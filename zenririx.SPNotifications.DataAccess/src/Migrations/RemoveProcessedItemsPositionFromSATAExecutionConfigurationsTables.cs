namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class RemoveProcessedItemsPositionFromSATAExecutionConfigurationsTables : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RemoveProcessedItemsPositionFromSATAExecutionConfigurationsTables));
        
        string IMigrationMetadata.Id
        {
            get { return "202112101139546_RemoveProcessedItemsPositionFromSATAExecutionConfigurationsTables"; }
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
            DropColumn("dbo.ScheduledActionExecutingConfigurations", "ProcessedItemPosition");
            DropColumn("dbo.TriggeredActionExecutingConfigurations", "ProcessedItemPosition");
        }
        
        public override void Down()
        {
            AddColumn("dbo.TriggeredActionExecutingConfigurations", "ProcessedItemPosition", c => c.Int());
            AddColumn("dbo.ScheduledActionExecutingConfigurations", "ProcessedItemPosition", c => c.Int());
        }
    }
}
