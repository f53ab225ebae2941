/*
 * Entity Framework migration that adds a nullable string column, EventRecieversIdentifier, to the
 * ChangeLogs table and drops it on rollback, discarding any values it held.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedEventRecieversIdentifierToChangeLog : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ChangeLogs", "EventRecieversIdentifier", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ChangeLogs", "EventRecieversIdentifier");
        }
    }
}
