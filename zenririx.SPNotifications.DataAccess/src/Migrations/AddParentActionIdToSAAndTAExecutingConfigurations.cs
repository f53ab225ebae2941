namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddParentActionIdToSAAndTAExecutingConfigurations : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddParentActionIdToSAAndTAExecutingConfigurations));
        
        string IMigrationMetadata.Id
        {
            get { return "202111121449253_AddParentActionIdToSAAndTAExecutingConfigurations"; }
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
            AddColumn("dbo.ScheduledActionExecutingConfigurations", "ParentActionId", c => c.Int());
            AddColumn("dbo.TriggeredActionExecutingConfigurations", "ParentActionId", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.TriggeredActionExecutingConfigurations", "ParentActionId");
            DropColumn("dbo.ScheduledActionExecutingConfigurations", "ParentActionId");
        }
    }
}
