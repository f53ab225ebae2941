namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class UpdatedScheduledActionsByWebUrl : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UpdatedScheduledActionsByWebUrl));
        
        public override void Up()
        {
            AddColumn("dbo.ScheduledActions", "WebUrl", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ScheduledActions", "WebUrl");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201708171523404_UpdatedScheduledActionsByWebUrl"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
