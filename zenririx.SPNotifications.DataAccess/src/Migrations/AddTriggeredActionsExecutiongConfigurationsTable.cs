namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddTriggeredActionsExecutiongConfigurationsTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddTriggeredActionsExecutiongConfigurationsTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201904241456176_AddTriggeredActionsExecutiongConfigurationsTable"; }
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
            CreateTable(
                "dbo.TriggeredActionExecutingConfigurations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TriggeredActionId = c.Int(nullable: false),
                        WeeklyDay = c.String(nullable: false),
                        MonthlyDay = c.String(),
                        Frequency = c.Int(nullable: false),
                        LastSentMonth = c.Int(nullable: false),
                        LastSentYear = c.Int(nullable: false),
                        SearchCondition = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TriggeredActions", t => t.TriggeredActionId, cascadeDelete: true)
                .Index(t => t.TriggeredActionId);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.TriggeredActionExecutingConfigurations", "TriggeredActionId", "dbo.TriggeredActions");
            DropIndex("dbo.TriggeredActionExecutingConfigurations", new[] { "TriggeredActionId" });
            DropTable("dbo.TriggeredActionExecutingConfigurations");
        }
    }
}
