/*
 * Removes the foreign key from scheduled action histories to scheduled actions, and Down restores
 * it.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System.Data.Entity.Migrations;
    
    public partial class RemovedSAHistoryForeignKeyToSA : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("dbo.ScheduledActionHistories", "ScheduledActionId", "dbo.ScheduledActions");
        }
        
        public override void Down()
        {
            // Cascade delete returns. Adding the key fails if any history row points at a missing
            // action.
            AddForeignKey("dbo.ScheduledActionHistories", "ScheduledActionId", "dbo.ScheduledActions", "Id", cascadeDelete: true);
        }
    }
}
