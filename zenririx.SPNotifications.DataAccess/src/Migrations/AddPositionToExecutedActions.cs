/*
 * Adds a nullable integer ProcessedItemPosition column to ExecutedActions on upgrade and drops it
 * on downgrade.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPositionToExecutedActions : DbMigration
    {
        public override void Up()
        {
            // With no nullable argument, c.Int() makes the column nullable, so existing rows need
            // no value.
            AddColumn("dbo.ExecutedActions", "ProcessedItemPosition", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ExecutedActions", "ProcessedItemPosition");
        }
    }
}
