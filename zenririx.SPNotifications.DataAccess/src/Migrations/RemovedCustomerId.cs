/*
 * Drops the CustomerId column from four tables, starting with the index on Actions. Down re-adds
 * each column as a non-nullable integer and rebuilds that index.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemovedCustomerId : DbMigration
    {
        public override void Up()
        {
            // Only Actions has an index on CustomerId. It must be removed before that column can
            // be dropped.
            DropIndex("dbo.Actions", new[] { "CustomerId" });
            DropColumn("dbo.Actions", "CustomerId");
            DropColumn("dbo.Aggregations", "CustomerId");
            DropColumn("dbo.CalculatedExpressions", "CustomerId");
            DropColumn("dbo.MetadataInheritances", "CustomerId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MetadataInheritances", "CustomerId", c => c.Int(nullable: false));
            AddColumn("dbo.CalculatedExpressions", "CustomerId", c => c.Int(nullable: false));
            AddColumn("dbo.Aggregations", "CustomerId", c => c.Int(nullable: false));
            // Down re-adds the columns in reverse order and creates the index only after its
            // column exists. Earlier values are not brought back.
            AddColumn("dbo.Actions", "CustomerId", c => c.Int(nullable: false));
            CreateIndex("dbo.Actions", "CustomerId");
        }
    }
}
