/*
 * Adds an unbounded, nullable DataJSON text column to the TriggeredActions table; Down drops it,
 * losing any data stored there.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDataJSONToTriggeredAction : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.TriggeredActions", "DataJSON", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.TriggeredActions", "DataJSON");
        }
    }
}
