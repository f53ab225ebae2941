/*
 * Schema migration that adds a required APIKey text column to the 3rdPartyAPIKeys table on Up and
 * removes it, with its values, on Down.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAPIKeyColumnTo3rdPartyAPIKeysTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.3rdPartyAPIKeys", "APIKey", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.3rdPartyAPIKeys", "APIKey");
        }
    }
}
