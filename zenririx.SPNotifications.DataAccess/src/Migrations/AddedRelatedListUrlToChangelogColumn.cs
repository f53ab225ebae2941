/*
 * An EF migration that adds a RelatedListUrl string column to ChangeLogColumns, and Down removes
 * it again.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddedRelatedListUrlToChangelogColumn : DbMigration
    {
        public override void Up()
        {
            // With no arguments the column is nullable and uncapped, so existing rows get null.
            AddColumn("dbo.ChangeLogColumns", "RelatedListUrl", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ChangeLogColumns", "RelatedListUrl");
        }
    }
}
