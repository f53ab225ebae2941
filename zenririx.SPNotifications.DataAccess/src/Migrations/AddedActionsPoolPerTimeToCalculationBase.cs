/*
 * Entity Framework migration that adds a pair of required columns, an Int ActionsToExecute and a
 * Long ActionsToExecuteTime, to each of the Aggregations, CalculatedExpressions and
 * MetadataInheritances tables, and removes them again on rollback.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddedActionsPoolPerTimeToCalculationBase : DbMigration
    {
        /// <summary>
        /// Applies the same two-column pattern to each of the three tables, so the tables gain
        /// matching columns.
        /// </summary>
        public override void Up()
        {
            AddColumn("dbo.Aggregations", "ActionsToExecute", c => c.Int(nullable: false));
            AddColumn("dbo.Aggregations", "ActionsToExecuteTime", c => c.Long(nullable: false));
            AddColumn("dbo.CalculatedExpressions", "ActionsToExecute", c => c.Int(nullable: false));
            AddColumn("dbo.CalculatedExpressions", "ActionsToExecuteTime", c => c.Long(nullable: false));
            AddColumn("dbo.MetadataInheritances", "ActionsToExecute", c => c.Int(nullable: false));
            AddColumn("dbo.MetadataInheritances", "ActionsToExecuteTime", c => c.Long(nullable: false));
        }
        
        /// <summary>
        /// Drops the six columns in the reverse order of Up, returning the schema to its prior
        /// state.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.MetadataInheritances", "ActionsToExecuteTime");
            DropColumn("dbo.MetadataInheritances", "ActionsToExecute");
            DropColumn("dbo.CalculatedExpressions", "ActionsToExecuteTime");
            DropColumn("dbo.CalculatedExpressions", "ActionsToExecute");
            DropColumn("dbo.Aggregations", "ActionsToExecuteTime");
            DropColumn("dbo.Aggregations", "ActionsToExecute");
        }
    }
}
