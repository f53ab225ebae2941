namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddTriggeredActionActionsTable : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddTriggeredActionActionsTable));
        
        string IMigrationMetadata.Id
        {
            get { return "201904241453578_AddTriggeredActionActionsTable"; }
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
                "dbo.TriggeredActionActions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ActionId = c.Int(nullable: false),
                        TriggeredActionId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Actions", t => t.ActionId, cascadeDelete: true)
                .ForeignKey("dbo.TriggeredActions", t => t.TriggeredActionId, cascadeDelete: true)
                .Index(t => t.TriggeredActionId)
                .Index(t => t.ActionId);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.TriggeredActionActions", "TriggeredActionId", "dbo.TriggeredActions");
            DropForeignKey("dbo.TriggeredActionActions", "ActionId", "dbo.Actions");
            DropIndex("dbo.TriggeredActionActions", new[] { "ActionId" });
            DropIndex("dbo.TriggeredActionActions", new[] { "TriggeredActionId" });
            DropTable("dbo.TriggeredActionActions");
        }
    }
}
