/*
 * Caps the lengths of several string columns and adds single-column indexes on lookup and filter
 * columns across the lock, aggregation, metadata-inheritance, value and web-hook tables. Down
 * undoes each step in reverse order.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddIndex : DbMigration
    {
        public override void Up()
        {
            // Lengths are capped before any index is created, because SQL Server cannot use an
            // unbounded nvarchar(max) column as an index key. Narrowing fails if any stored value
            // is longer than the new limit.
            AlterColumn("dbo.Locks", "Value", c => c.String(nullable: false, maxLength: 250));
            AlterColumn("dbo.Aggregations", "TargetListUrl", c => c.String(nullable: false, maxLength: 256));
            // TargetColumnName stays nullable in both tables, so only its length changes.
            AlterColumn("dbo.Aggregations", "TargetColumnName", c => c.String(maxLength: 256));
            AlterColumn("dbo.MetadataInheritances", "TargetListUrl", c => c.String(nullable: false, maxLength: 256));
            AlterColumn("dbo.MetadataInheritances", "TargetColumnName", c => c.String(maxLength: 256));
            AlterColumn("dbo.WebHookActionDefinitions", "StateKey", c => c.String(nullable: false, maxLength: 36));
            // CreateIndex defaults to a non-unique index with EF's conventional name, so Down can
            // drop it by table and column alone.
            CreateIndex("dbo.Locks", "Value");
            CreateIndex("dbo.Locks", "IsLocked");
            CreateIndex("dbo.Aggregations", "TargetListUrl");
            CreateIndex("dbo.Aggregations", "TargetColumnName");
            CreateIndex("dbo.Aggregations", "TenantId");
            CreateIndex("dbo.Aggregations", "NeedToDelete");
            CreateIndex("dbo.CountValues", "ParentItemId");
            CreateIndex("dbo.MetadataInheritances", "TargetListUrl");
            CreateIndex("dbo.MetadataInheritances", "TargetColumnName");
            CreateIndex("dbo.MetadataInheritances", "TenantId");
            CreateIndex("dbo.MetadataInheritances", "NeedToDelete");
            CreateIndex("dbo.NumberValues", "ParentItemId");
            CreateIndex("dbo.StringValues", "ParentItemId");
            CreateIndex("dbo.WebHookActionDefinitions", "StateKey");
            CreateIndex("dbo.WebHookActionDefinitions", "SourceId");
        }
        
        public override void Down()
        {
            // Indexes are dropped before the columns are widened again, since SQL Server will not
            // alter a column that an index still covers.
            DropIndex("dbo.WebHookActionDefinitions", new[] { "SourceId" });
            DropIndex("dbo.WebHookActionDefinitions", new[] { "StateKey" });
            DropIndex("dbo.StringValues", new[] { "ParentItemId" });
            DropIndex("dbo.NumberValues", new[] { "ParentItemId" });
            DropIndex("dbo.MetadataInheritances", new[] { "NeedToDelete" });
            DropIndex("dbo.MetadataInheritances", new[] { "TenantId" });
            DropIndex("dbo.MetadataInheritances", new[] { "TargetColumnName" });
            DropIndex("dbo.MetadataInheritances", new[] { "TargetListUrl" });
            DropIndex("dbo.CountValues", new[] { "ParentItemId" });
            DropIndex("dbo.Aggregations", new[] { "NeedToDelete" });
            DropIndex("dbo.Aggregations", new[] { "TenantId" });
            DropIndex("dbo.Aggregations", new[] { "TargetColumnName" });
            DropIndex("dbo.Aggregations", new[] { "TargetListUrl" });
            DropIndex("dbo.Locks", new[] { "IsLocked" });
            DropIndex("dbo.Locks", new[] { "Value" });
            // Leaving out maxLength makes the columns unbounded strings again, with the same
            // nullability as in Up.
            AlterColumn("dbo.WebHookActionDefinitions", "StateKey", c => c.String(nullable: false));
            AlterColumn("dbo.MetadataInheritances", "TargetColumnName", c => c.String());
            AlterColumn("dbo.MetadataInheritances", "TargetListUrl", c => c.String(nullable: false));
            AlterColumn("dbo.Aggregations", "TargetColumnName", c => c.String());
            AlterColumn("dbo.Aggregations", "TargetListUrl", c => c.String(nullable: false));
            AlterColumn("dbo.Locks", "Value", c => c.String(nullable: false));
        }
    }
}
