/*
 * Drops the ClientId and ClientSecret columns from PublishDatas on upgrade. Downgrade re-adds them
 * as a string and a non-nullable Guid, but their dropped values are not restored.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveClientIdAndClientSecretFromPublishData : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.PublishDatas", "ClientId");
            DropColumn("dbo.PublishDatas", "ClientSecret");
        }
        
        public override void Down()
        {
            AddColumn("dbo.PublishDatas", "ClientSecret", c => c.String());
            // The columns are re-added in the reverse of the order Up drops them.
            AddColumn("dbo.PublishDatas", "ClientId", c => c.Guid(nullable: false));
        }
    }
}
