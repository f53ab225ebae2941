/*
 * Migration that adds a Creator text column to the 3rdPartyAPIKeys table; Down drops it along with
 * its values.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCreatorColumnTo3rdPartyAPIKeysTable : DbMigration
    {
        public override void Up()
        {
            // No nullable argument is given, so the column accepts null and existing rows keep
            // null.
            AddColumn("dbo.3rdPartyAPIKeys", "Creator", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.3rdPartyAPIKeys", "Creator");
        }
    }
}
