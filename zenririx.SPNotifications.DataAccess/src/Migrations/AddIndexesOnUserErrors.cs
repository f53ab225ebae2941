/*
 * Adds separate single-column indexes on the CalculationType, CalculationId and Created columns of
 * UserErrors, and removes them again on rollback.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddIndexesOnUserErrors : DbMigration
    {
        public override void Up()
        {
            CreateIndex("dbo.UserErrors", "CalculationType");
            CreateIndex("dbo.UserErrors", "CalculationId");
            CreateIndex("dbo.UserErrors", "Created");
        }
        
        public override void Down()
        {
            // Drops them in reverse order, found by the same column names used in Up.
            DropIndex("dbo.UserErrors", new[] { "Created" });
            DropIndex("dbo.UserErrors", new[] { "CalculationId" });
            DropIndex("dbo.UserErrors", new[] { "CalculationType" });
        }
    }
}
