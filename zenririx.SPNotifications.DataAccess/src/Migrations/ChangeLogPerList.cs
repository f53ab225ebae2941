/*
 * Up reshapes the schema around change logs. It splits the single change-log link on
 * MetadataInheritances into a source link and a target link. It adds tenant and list identifiers
 * to ChangeLogs and creates three child tables of ChangeLogs for column, value and lookup-value
 * rows. Down undoes each step in reverse order, removing foreign keys and indexes before the
 * columns and tables they depend on.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeLogPerList : DbMigration
    {
        public override void Up()
        {
            // Renaming rather than dropping keeps the existing link values, which become the
            // source side of the pair; TargetChangeLogId is added further down.
            RenameColumn("dbo.MetadataInheritances", "ChangeLogId", "SourceChangeLogId");
            // The index is renamed to match the renamed column, and Down renames both back in the
            // opposite order.
            RenameIndex("dbo.MetadataInheritances", "IX_ChangeLogId", "IX_SourceChangeLogId");
            // With cascadeDelete, deleting a ChangeLogs row also removes its ChangeLogColumns
            // rows; the same holds for the two value tables below.
            CreateTable(
                "dbo.ChangeLogColumns",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FieldName = c.String(),
                        ChangeLogId = c.Int(nullable: false),
                        State = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ChangeLogs", t => t.ChangeLogId, cascadeDelete: true)
                .Index(t => t.ChangeLogId);
            
            // The composite key allows one row per item, change log and field name, so FieldName
            // must be non-null and is capped at 128 characters.
            CreateTable(
                "dbo.ListValues",
                c => new
                    {
                        ChangeLogId = c.Int(nullable: false),
                        ListId = c.Guid(nullable: false),
                        ItemId = c.Int(nullable: false),
                        FieldValue = c.String(maxLength: 128),
                        FieldName = c.String(nullable: false, maxLength: 128),
                        State = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ItemId, t.ChangeLogId, t.FieldName })
                .ForeignKey("dbo.ChangeLogs", t => t.ChangeLogId, cascadeDelete: true)
                .Index(t => t.ChangeLogId);
            
            // Adding Version to the key lets the same item, change log and field hold several
            // rows, one per version number.
            CreateTable(
                "dbo.LookupListValues",
                c => new
                    {
                        ListId = c.Guid(nullable: false),
                        ItemId = c.Int(nullable: false),
                        FieldValue = c.String(maxLength: 128),
                        FieldName = c.String(nullable: false, maxLength: 128),
                        LookupValue = c.String(),
                        State = c.Int(nullable: false),
                        ChangeLogId = c.Int(nullable: false),
                        Version = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ItemId, t.ChangeLogId, t.FieldName, t.Version })
                .ForeignKey("dbo.ChangeLogs", t => t.ChangeLogId, cascadeDelete: true)
                .Index(t => t.ChangeLogId);
            
            AddColumn("dbo.ChangeLogs", "TenantId", c => c.Guid(nullable: false));
            AddColumn("dbo.ChangeLogs", "ListId", c => c.Guid(nullable: false));
            // The column is nullable and its foreign key below has no cascade delete, so an
            // inheritance row may have no target change log.
            AddColumn("dbo.MetadataInheritances", "TargetChangeLogId", c => c.Int());
            AddColumn("dbo.MetadataInheritances", "LastSourceListActionTime", c => c.Long(nullable: false));
            AddColumn("dbo.MetadataInheritances", "LastTargetListActionTime", c => c.Long(nullable: false));
            CreateIndex("dbo.MetadataInheritances", "TargetChangeLogId");
            AddForeignKey("dbo.MetadataInheritances", "TargetChangeLogId", "dbo.ChangeLogs", "Id");
        }
        
        public override void Down()
        {
            // Foreign keys are dropped first because they still refer to the indexes, columns and
            // tables removed below.
            DropForeignKey("dbo.MetadataInheritances", "TargetChangeLogId", "dbo.ChangeLogs");
            DropForeignKey("dbo.LookupListValues", "ChangeLogId", "dbo.ChangeLogs");
            DropForeignKey("dbo.ListValues", "ChangeLogId", "dbo.ChangeLogs");
            DropForeignKey("dbo.ChangeLogColumns", "ChangeLogId", "dbo.ChangeLogs");
            DropIndex("dbo.MetadataInheritances", new[] { "TargetChangeLogId" });
            DropIndex("dbo.LookupListValues", new[] { "ChangeLogId" });
            DropIndex("dbo.ListValues", new[] { "ChangeLogId" });
            DropIndex("dbo.ChangeLogColumns", new[] { "ChangeLogId" });
            DropColumn("dbo.MetadataInheritances", "LastTargetListActionTime");
            DropColumn("dbo.MetadataInheritances", "LastSourceListActionTime");
            DropColumn("dbo.MetadataInheritances", "TargetChangeLogId");
            DropColumn("dbo.ChangeLogs", "ListId");
            DropColumn("dbo.ChangeLogs", "TenantId");
            // The tables are dropped only after their foreign keys and indexes are gone.
            DropTable("dbo.LookupListValues");
            DropTable("dbo.ListValues");
            DropTable("dbo.ChangeLogColumns");
            // The rename runs last, reversing Up's first two steps and restoring the original
            // column and index names.
            RenameIndex("dbo.MetadataInheritances", "IX_SourceChangeLogId", "IX_ChangeLogId");
            RenameColumn("dbo.MetadataInheritances", "SourceChangeLogId", "ChangeLogId");
        }
    }
}
