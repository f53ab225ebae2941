/*
 * Adds a non-nullable integer ModerationStatus column to ListItemVersionValues, and Down removes
 * it.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddModerationStatusToListItemVersionValue : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ListItemVersionValues", "ModerationStatus", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Dropping the column discards every stored ModerationStatus value, and running Up
            // again does not bring them back.
            DropColumn("dbo.ListItemVersionValues", "ModerationStatus");
        }
    }
}
