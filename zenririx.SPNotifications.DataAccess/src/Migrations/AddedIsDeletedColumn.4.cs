/*
 * Adds a non-nullable IsDeleted boolean column to dbo.Actions, and removes it on rollback.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedIsDeletedColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Actions", "IsDeleted", c => c.Boolean(nullable: false));
            
        }
        
        public override void Down()
        {
            // Dropping the column discards any stored IsDeleted values.
            DropColumn("dbo.Actions", "IsDeleted");
        }
    }
}
