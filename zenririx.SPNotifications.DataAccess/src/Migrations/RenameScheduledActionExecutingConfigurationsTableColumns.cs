/*
 * Renames two columns of dbo.ScheduledActionExecutingConfigurations: ExecutedActionType becomes
 * ActionType and ActionInfo becomes ActionConfigurationInfo, and Down restores both old names.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RenameScheduledActionExecutingConfigurationsTableColumns : DbMigration
    {
        public override void Up()
        {
            // Expects the table under its new name, which the table-rename migration with the
            // earlier Id provides.
            RenameColumn(table: "dbo.ScheduledActionExecutingConfigurations", name: "ExecutedActionType", newName: "ActionType");
            RenameColumn(table: "dbo.ScheduledActionExecutingConfigurations", name: "ActionInfo", newName: "ActionConfigurationInfo");
        }
        
        public override void Down()
        {
            // Each Down rename exactly undoes one Up rename.
            RenameColumn(table: "dbo.ScheduledActionExecutingConfigurations", name: "ActionType", newName: "ExecutedActionType");
            RenameColumn(table: "dbo.ScheduledActionExecutingConfigurations", name: "ActionConfigurationInfo", newName: "ActionInfo");
        }
    }
}
