namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddedMetadataInheritance : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddedMetadataInheritance));
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "201611101416417_AddedMetadataInheritance"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.MetadataInheritanceActions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ActionId = c.Int(nullable: false),
                        MetadataInheritanceId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Actions", t => t.ActionId, cascadeDelete: true)
                .ForeignKey("dbo.MetadataInheritances", t => t.MetadataInheritanceId, cascadeDelete: true)
                .Index(t => t.MetadataInheritanceId)
                .Index(t => t.ActionId);
            
            CreateTable(
                "dbo.MetadataInheritances",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Title = c.String(nullable: false),
                        ClassId = c.Guid(nullable: false),
                        Executor = c.String(),
                        ClassName = c.String(nullable: false),
                        SecurityScope = c.Guid(nullable: false),
                        GroupName = c.String(),
                        ExecutionId = c.String(),
                        Description = c.String(),
                        IsProcessed = c.Boolean(nullable: false),
                        ListId = c.Guid(nullable: false),
                        WebUrl = c.String(nullable: false),
                        WebId = c.Guid(nullable: false),
                        ItemId = c.Int(nullable: false),
                        IsError = c.Boolean(nullable: false),
                        ExecOrder = c.Int(nullable: false),
                        ShowInLog = c.Boolean(nullable: false),
                        ChangeLogId = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ChangeLogs", t => t.ChangeLogId)
                .Index(t => t.ChangeLogId);
            
            RenameColumn(table: "dbo.Aggregations", name: "AggregatedListUrl", newName: "TargetListUrl");
            RenameColumn(table: "dbo.Aggregations", name: "AggregatedListId", newName: "TargetListId");
            RenameColumn(table: "dbo.Aggregations", name: "AggregatedColumnName", newName: "TargetColumnName");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.MetadataInheritanceActions", "MetadataInheritanceId", "dbo.MetadataInheritances");
            DropForeignKey("dbo.MetadataInheritances", "ChangeLogId", "dbo.ChangeLogs");
            DropForeignKey("dbo.MetadataInheritanceActions", "ActionId", "dbo.Actions");
            DropIndex("dbo.MetadataInheritances", new[] { "ChangeLogId" });
            DropIndex("dbo.MetadataInheritanceActions", new[] { "ActionId" });
            DropIndex("dbo.MetadataInheritanceActions", new[] { "MetadataInheritanceId" });
            DropTable("dbo.MetadataInheritances");
            DropTable("dbo.MetadataInheritanceActions");
            RenameColumn(table: "dbo.Aggregations", name: "TargetListUrl", newName: "AggregatedListUrl");
            RenameColumn(table: "dbo.Aggregations", name: "TargetListId", newName: "AggregatedListId");
            RenameColumn(table: "dbo.Aggregations", name: "TargetColumnName", newName: "AggregatedColumnName");
        }
    }
}
