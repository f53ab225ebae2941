/*
 * An EF migration that adds a non-nullable IsCheckedOut flag to the ListValues and
 * LookupListValues tables and indexes each one. Down undoes these steps in reverse order.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddCheckoutColumnToValues : DbMigration
    {
        public override void Up()
        {
            // The false default gives existing rows a value, which adding a non-nullable column
            // needs.
            AddColumn("dbo.ListValues", "IsCheckedOut", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.LookupListValues", "IsCheckedOut", c => c.Boolean(nullable: false, defaultValue: false));
            CreateIndex("dbo.ListValues", "IsCheckedOut");
            CreateIndex("dbo.LookupListValues", "IsCheckedOut");
        }
        
        public override void Down()
        {
            // The indexes are dropped first because each covers a column that is dropped below.
            DropIndex("dbo.LookupListValues", new[] { "IsCheckedOut" });
            DropIndex("dbo.ListValues", new[] { "IsCheckedOut" });
            DropColumn("dbo.LookupListValues", "IsCheckedOut");
            DropColumn("dbo.ListValues", "IsCheckedOut");
        }
    }
}
