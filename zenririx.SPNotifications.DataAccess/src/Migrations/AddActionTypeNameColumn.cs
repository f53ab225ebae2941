/*
 * Adds a nullable ActionTypeName text column, capped at 50 characters, to both action executing
 * configuration tables, and removes it again on rollback.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddActionTypeNameColumn : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ScheduledActionExecutingConfigurations", "ActionTypeName", c => c.String(maxLength: 50));
            AddColumn("dbo.TriggeredActionExecutingConfigurations", "ActionTypeName", c => c.String(maxLength: 50));
        }
        
        /// <summary>
        /// Drops both columns in the reverse order of Up, discarding any stored names.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.TriggeredActionExecutingConfigurations", "ActionTypeName");
            DropColumn("dbo.ScheduledActionExecutingConfigurations", "ActionTypeName");
        }
    }
}
