namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddProcessedItemPositionColumntToTriggeredActionExecutingConfigurationsTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddProcessedItemPositionColumntToTriggeredActionExecutingConfigurationsTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201905141500392_AddProcessedItemPositionColumntToTriggeredActionExecutingConfigurationsTable"; }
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
            AddColumn("dbo.TriggeredActionExecutingConfigurations", "ProcessedItemPosition", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.TriggeredActionExecutingConfigurations", "ProcessedItemPosition");
        }
    }
}
