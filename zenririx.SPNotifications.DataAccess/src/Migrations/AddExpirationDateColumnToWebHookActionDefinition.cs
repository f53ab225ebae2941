/*
 * Migration that adds a nullable ExpirationDate column to WebHookActionDefinitions and indexes it,
 * so queries that filter or sort by expiry can use the index.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddExpirationDateColumnToWebHookActionDefinition : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.WebHookActionDefinitions", "ExpirationDate", c => c.DateTime());
            CreateIndex("dbo.WebHookActionDefinitions", "ExpirationDate");
        }
        
        public override void Down()
        {
            // The index goes first, because the column cannot be dropped while an index still uses
            // it.
            DropIndex("dbo.WebHookActionDefinitions", new[] { "ExpirationDate" });
            DropColumn("dbo.WebHookActionDefinitions", "ExpirationDate");
        }
    }
}
