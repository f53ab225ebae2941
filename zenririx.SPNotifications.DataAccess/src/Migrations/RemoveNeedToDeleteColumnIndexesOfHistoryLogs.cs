/*
 * Drops the NeedToDelete indexes on both history log tables, leaving the column; Down rebuilds
 * them.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveNeedToDeleteColumnIndexesOfHistoryLogs : DbMigration
    {
        public override void Up()
        {
            // The column array lets EF derive the conventional index name, matching the one
            // CreateIndex would produce.
            DropIndex("dbo.SAHistoryLogs", new[] { "NeedToDelete" });
            DropIndex("dbo.TAHistoryLogs", new[] { "NeedToDelete" });
        }
        
        public override void Down()
        {
            CreateIndex("dbo.TAHistoryLogs", "NeedToDelete");
            CreateIndex("dbo.SAHistoryLogs", "NeedToDelete");
        }
    }
}
