/*
 * Adds a nullable boolean StaticAddin column to the PublishDatas table on upgrade and drops it on
 * downgrade.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedStaticAddinFieldToPublishData : DbMigration
    {
        public override void Up()
        {
            // Boolean() without a nullable argument gives a nullable column, so existing rows need
            // no value.
            AddColumn("dbo.PublishDatas", "StaticAddin", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.PublishDatas", "StaticAddin");
        }
    }
}
