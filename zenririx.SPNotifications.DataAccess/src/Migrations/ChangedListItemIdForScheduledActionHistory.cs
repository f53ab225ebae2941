/*
 * Makes ScheduledActionHistories.ListItemId a nullable int on upgrade and returns it to a
 * non-nullable int on downgrade.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ChangedListItemIdForScheduledActionHistory : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.ScheduledActionHistories", "ListItemId", c => c.Int());
        }
        
        public override void Down()
        {
            // Reverting cannot succeed while any row still holds a null ListItemId.
            AlterColumn("dbo.ScheduledActionHistories", "ListItemId", c => c.Int(nullable: false));
        }
    }
}
