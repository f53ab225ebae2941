/*
 * An EF migration that adds a nullable RelatedListId GUID to ChangeLogColumns, makes FieldName
 * required and caps its length, and indexes both columns. Down drops the indexes and then reverts
 * the columns.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddReferencedListIdToChangeLogColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ChangeLogColumns", "RelatedListId", c => c.Guid());
            // The 128-character cap lets SQL Server index FieldName below, since a max-length
            // string can't be an index key. Any existing row with a null FieldName makes this step
            // fail.
            AlterColumn("dbo.ChangeLogColumns", "FieldName", c => c.String(nullable: false, maxLength: 128));
            CreateIndex("dbo.ChangeLogColumns", "FieldName");
            CreateIndex("dbo.ChangeLogColumns", "RelatedListId");
        }
        
        public override void Down()
        {
            DropIndex("dbo.ChangeLogColumns", new[] { "RelatedListId" });
            DropIndex("dbo.ChangeLogColumns", new[] { "FieldName" });
            AlterColumn("dbo.ChangeLogColumns", "FieldType", c => c.String());
            AlterColumn("dbo.ChangeLogColumns", "FieldName", c => c.String());
            DropColumn("dbo.ChangeLogColumns", "RelatedListId");
        }
    }
}
