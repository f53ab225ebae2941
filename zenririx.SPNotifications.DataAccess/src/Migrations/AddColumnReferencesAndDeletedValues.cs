using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
using System.Linq.Expressions;

namespace zenririx.SPNotifications.DataAccess.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddColumnReferencesAndDeletedValues : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddColumnReferencesAndDeletedValues));

        string IMigrationMetadata.Id
        {
            get { return "201611291333431_AddColumnReferencesAndDeletedValues"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return this.Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            DropForeignKey("dbo.MetadataInheritances", "ChangeLogId", "dbo.ChangeLogs");
            DropForeignKey("dbo.MetadataInheritances", "TargetChangeLogId", "dbo.ChangeLogs");
            DropIndex("dbo.MetadataInheritances", new[] { "SourceChangeLogId" });
            DropIndex("dbo.MetadataInheritances", new[] { "TargetChangeLogId" });
            CreateTable(
                "dbo.ChangeLogColumnReferences",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ChangeLogColumnId = c.Int(nullable: false),
                        RefCount = c.Int(nullable: false),
                        LastExecutedTime = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ChangeLogColumns", t => t.ChangeLogColumnId, cascadeDelete: true)
                .Index(t => t.ChangeLogColumnId)
                .Index(t => t.LastExecutedTime);
            
            AddColumn("dbo.ChangeLogColumns", "FieldType", c => c.String());
            AddColumn("dbo.ListValues", "MarkedForDelete", c => c.Boolean(nullable: false));
            AddColumn("dbo.LookupListValues", "MarkedForDelete", c => c.Boolean(nullable: false));
            AddColumn("dbo.MetadataInheritances", "SourceChangeLogColumnRefId", c => c.Int());
            AddColumn("dbo.MetadataInheritances", "TargetChangeLogColumnRefId", c => c.Int());
            CreateIndex("dbo.ListValues", "MarkedForDelete");
            CreateIndex("dbo.ListValues", "LastChangeLogToken");
            CreateIndex("dbo.LookupListValues", "MarkedForDelete");
            CreateIndex("dbo.LookupListValues", "LastChangeLogToken");
            CreateIndex("dbo.MetadataInheritances", "SourceChangeLogColumnRefId");
            CreateIndex("dbo.MetadataInheritances", "TargetChangeLogColumnRefId");
            AddForeignKey("dbo.MetadataInheritances", "SourceChangeLogColumnRefId", "dbo.ChangeLogColumnReferences", "Id");
            AddForeignKey("dbo.MetadataInheritances", "TargetChangeLogColumnRefId", "dbo.ChangeLogColumnReferences", "Id");
            DropColumn("dbo.ChangeLogColumns", "FieldRefrencesCount");
            DropColumn("dbo.MetadataInheritances", "SourceChangeLogId");
            DropColumn("dbo.MetadataInheritances", "TargetChangeLogId");
            DropColumn("dbo.MetadataInheritances", "LastSourceListActionTime");
            DropColumn("dbo.MetadataInheritances", "LastTargetListActionTime");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MetadataInheritances", "LastTargetListActionTime", c => c.Long(nullable: false));
            AddColumn("dbo.MetadataInheritances", "LastSourceListActionTime", c => c.Long(nullable: false));
            AddColumn("dbo.MetadataInheritances", "TargetChangeLogId", c => c.Int());
            AddColumn("dbo.MetadataInheritances", "SourceChangeLogId", c => c.Int());
            AddColumn("dbo.ChangeLogColumns", "FieldRefrencesCount", c => c.Int(nullable: false));
            DropForeignKey("dbo.MetadataInheritances", "TargetChangeLogColumnRefId", "dbo.ChangeLogColumnReferences");
            DropForeignKey("dbo.MetadataInheritances", "SourceChangeLogColumnRefId", "dbo.ChangeLogColumnReferences");
            DropForeignKey("dbo.ChangeLogColumnReferences", "ChangeLogColumnId", "dbo.ChangeLogColumns");
            DropIndex("dbo.MetadataInheritances", new[] { "TargetChangeLogColumnRefId" });
            DropIndex("dbo.MetadataInheritances", new[] { "SourceChangeLogColumnRefId" });
            DropIndex("dbo.LookupListValues", new[] { "LastChangeLogToken" });
            DropIndex("dbo.LookupListValues", new[] { "MarkedForDelete" });
            DropIndex("dbo.ListValues", new[] { "LastChangeLogToken" });
            DropIndex("dbo.ListValues", new[] { "MarkedForDelete" });
            DropIndex("dbo.ChangeLogColumnReferences", new[] { "LastExecutedTime" });
            DropIndex("dbo.ChangeLogColumnReferences", new[] { "ChangeLogColumnId" });
            DropColumn("dbo.MetadataInheritances", "TargetChangeLogColumnRefId");
            DropColumn("dbo.MetadataInheritances", "SourceChangeLogColumnRefId");
            DropColumn("dbo.LookupListValues", "MarkedForDelete");
            DropColumn("dbo.ListValues", "MarkedForDelete");
            DropColumn("dbo.ChangeLogColumns", "FieldType");
            DropTable("dbo.ChangeLogColumnReferences");
            CreateIndex("dbo.MetadataInheritances", "TargetChangeLogId");
            CreateIndex("dbo.MetadataInheritances", "SourceChangeLogId");
            AddForeignKey("dbo.MetadataInheritances", "TargetChangeLogId", "dbo.ChangeLogs", "Id");
            AddForeignKey("dbo.MetadataInheritances", "SourceChangeLogId", "dbo.ChangeLogs", "Id");
        }
    }
}
