namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddTriggeredActionHistoriesTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddTriggeredActionHistoriesTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201904241458217_AddTriggeredActionHistoriesTable"; }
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
                "dbo.TriggeredActionHistories",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        TriggeredActionId = c.Int(nullable: false),
                        Items = c.Int(nullable: false),
                        SentItems = c.Int(nullable: false),
                        ExecutionDateTypeValue = c.String(nullable: false),
                        ExecutionStateValue = c.String(),
                        ErrorMessage = c.String(),
                        ExecutionTime = c.Int(),
                        FailedItems = c.Int(nullable: false),
                        ExecutionLog = c.String(),
                        ExecutionDateUtc = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TriggeredActions", t => t.TriggeredActionId, cascadeDelete: true)
                .Index(t => t.TriggeredActionId);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.TriggeredActionHistories", "TriggeredActionId", "dbo.TriggeredActions");
            DropIndex("dbo.TriggeredActionHistories", new[] { "TriggeredActionId" });
            DropTable("dbo.TriggeredActionHistories");
        }
    }
}
