/*
 * Up is empty, so applying this migration changes no schema.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RunSeedDataForCustomerUniqueIdentifier : DbMigration
    {
        public override void Up()
        {
        }
    }
}
