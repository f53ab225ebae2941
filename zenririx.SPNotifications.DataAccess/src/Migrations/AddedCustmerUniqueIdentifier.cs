/*
 * Adds a non-nullable Guid CustomerIdentifier column to Actions, Aggregations,
 * CalculatedExpressions and MetadataInheritances, and indexes it on Actions alone. Down reverses
 * each step in the opposite order.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedCustmerUniqueIdentifier : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Actions", "CustomerIdentifier", c => c.Guid(nullable: false));
            AddColumn("dbo.Aggregations", "CustomerIdentifier", c => c.Guid(nullable: false));
            AddColumn("dbo.CalculatedExpressions", "CustomerIdentifier", c => c.Guid(nullable: false));
            AddColumn("dbo.MetadataInheritances", "CustomerIdentifier", c => c.Guid(nullable: false));
            // Only Actions gets an index on the new column. The other three tables stay unindexed.
            CreateIndex("dbo.Actions", "CustomerIdentifier");
        }
        
        public override void Down()
        {
            // The index is dropped before the Actions column because SQL Server will not drop a
            // column that an index still uses.
            DropIndex("dbo.Actions", new[] { "CustomerIdentifier" });
            DropColumn("dbo.MetadataInheritances", "CustomerIdentifier");
            DropColumn("dbo.CalculatedExpressions", "CustomerIdentifier");
            DropColumn("dbo.Aggregations", "CustomerIdentifier");
            DropColumn("dbo.Actions", "CustomerIdentifier");
        }
    }
}
