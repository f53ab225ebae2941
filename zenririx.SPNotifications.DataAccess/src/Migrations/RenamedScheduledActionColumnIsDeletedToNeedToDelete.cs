/*
 * Renames the IsDeleted column of ScheduledActions to NeedToDelete and keeps it indexed. Downgrade
 * runs the same three steps with the names swapped.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RenamedScheduledActionColumnIsDeletedToNeedToDelete : DbMigration
    {
        public override void Up()
        {
            // The index is identified by its column name, so it is dropped before the rename and
            // rebuilt on the new name afterwards.
            DropIndex("dbo.ScheduledActions", new[] { "IsDeleted" });
            RenameColumn(table: "dbo.ScheduledActions", name: "IsDeleted", newName: "NeedToDelete");
            CreateIndex("dbo.ScheduledActions", "NeedToDelete");
        }
        
        public override void Down()
        {
            // Same order as Up: index off, rename, index back on.
            DropIndex("dbo.ScheduledActions", new[] { "NeedToDelete" });
            RenameColumn(table: "dbo.ScheduledActions", name: "NeedToDelete", newName: "IsDeleted");
            CreateIndex("dbo.ScheduledActions", "IsDeleted");
        }
    }
}
