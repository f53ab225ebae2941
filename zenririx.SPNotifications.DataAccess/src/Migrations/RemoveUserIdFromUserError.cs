/*
 * Removes the indexed UserId column from UserErrors. Down restores it as a non-nullable integer
 * with its index.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveUserIdFromUserError : DbMigration
    {
        public override void Up()
        {
            // The index must go first, because SQL Server cannot drop a column that an index still
            // covers.
            DropIndex("dbo.UserErrors", new[] { "UserId" });
            DropColumn("dbo.UserErrors", "UserId");
        }
        
        public override void Down()
        {
            AddColumn("dbo.UserErrors", "UserId", c => c.Int(nullable: false));
            CreateIndex("dbo.UserErrors", "UserId");
        }
    }
}
