/*
 * Replaces the StaticAddin boolean on PublishDatas with a non-nullable integer ContextProviderType
 * column, and does the reverse on downgrade; StaticAddin values are dropped, not converted.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangedPublishDataCOntextProviderType : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.PublishDatas", "ContextProviderType", c => c.Int(nullable: false));
            DropColumn("dbo.PublishDatas", "StaticAddin");
        }
        
        public override void Down()
        {
            // The restored StaticAddin column is nullable and empty, not refilled from
            // ContextProviderType.
            AddColumn("dbo.PublishDatas", "StaticAddin", c => c.Boolean());
            DropColumn("dbo.PublishDatas", "ContextProviderType");
        }
    }
}
