namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class MakeParentActionIdAsForeignKeyToSameTables : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MakeParentActionIdAsForeignKeyToSameTables));
        
        string IMigrationMetadata.Id
        {
            get { return "202111161526514_MakeParentActionIdAsForeignKeyToSameTables"; }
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
            CreateIndex("dbo.ScheduledActionExecutingConfigurations", "ParentActionId");
            CreateIndex("dbo.TriggeredActionExecutingConfigurations", "ParentActionId");
            AddForeignKey("dbo.ScheduledActionExecutingConfigurations", "ParentActionId", "dbo.ScheduledActionExecutingConfigurations", "Id");
            AddForeignKey("dbo.TriggeredActionExecutingConfigurations", "ParentActionId", "dbo.TriggeredActionExecutingConfigurations", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.TriggeredActionExecutingConfigurations", "ParentActionId", "dbo.TriggeredActionExecutingConfigurations");
            DropForeignKey("dbo.ScheduledActionExecutingConfigurations", "ParentActionId", "dbo.ScheduledActionExecutingConfigurations");
            DropIndex("dbo.TriggeredActionExecutingConfigurations", new[] { "ParentActionId" });
            DropIndex("dbo.ScheduledActionExecutingConfigurations", new[] { "ParentActionId" });
        }
    }
}
