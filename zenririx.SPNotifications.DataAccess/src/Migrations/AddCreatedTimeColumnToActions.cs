/*
 * Migration that adds a CreatedTime date column to the Actions table; Down drops it again, losing
 * any stored values.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCreatedTimeColumnToActions : DbMigration
    {
        public override void Up()
        {
            // With no arguments the column is nullable, so existing rows hold null.
            AddColumn("dbo.Actions", "CreatedTime", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Actions", "CreatedTime");
        }
    }
}
