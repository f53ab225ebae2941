/*
 * Migration that drops the TenantUrl column from 3rdPartyAPIKeys. Down recreates it as required
 * text of up to 256 characters but cannot restore the old values.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveTenantUrlFrom3rdPartyKeysTable : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.3rdPartyAPIKeys", "TenantUrl");
        }
        
        public override void Down()
        {
            AddColumn("dbo.3rdPartyAPIKeys", "TenantUrl", c => c.String(nullable: false, maxLength: 256));
        }
    }
}
