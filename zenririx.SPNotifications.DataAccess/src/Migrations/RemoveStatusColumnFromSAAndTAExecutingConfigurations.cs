namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class RemoveStatusColumnFromSAAndTAExecutingConfigurations : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RemoveStatusColumnFromSAAndTAExecutingConfigurations));
        
        string IMigrationMetadata.Id
        {
            get { return "202111151518567_RemoveStatusColumnFromSAAndTAExecutingConfigurations"; }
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
            DropColumn("dbo.ScheduledActionExecutingConfigurations", "Status");
            DropColumn("dbo.TriggeredActionExecutingConfigurations", "Status");
        }
        
        public override void Down()
        {
            AddColumn("dbo.TriggeredActionExecutingConfigurations", "Status", c => c.Int(nullable: false));
            AddColumn("dbo.ScheduledActionExecutingConfigurations", "Status", c => c.Int(nullable: false));
        }
    }
}
