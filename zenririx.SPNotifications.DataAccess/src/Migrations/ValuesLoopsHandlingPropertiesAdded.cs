/*
 * Entity Framework migration that renames OldRawValue to ServiceSetValue and adds a required Int
 * ValueSetLoopCount in both the ListValues and LookupListValues tables.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ValuesLoopsHandlingPropertiesAdded : DbMigration
    {
        public override void Up()
        {
            // RenameColumn keeps the stored data, so existing OldRawValue contents carry over
            // under the new name.
            RenameColumn("dbo.ListValues", "OldRawValue", "ServiceSetValue");
            AddColumn("dbo.ListValues", "ValueSetLoopCount", c => c.Int(nullable: false));
            RenameColumn("dbo.LookupListValues", "OldRawValue", "ServiceSetValue");
            AddColumn("dbo.LookupListValues", "ValueSetLoopCount", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Undoes each table's steps in reverse, dropping ValueSetLoopCount and restoring the
            // OldRawValue name.
            DropColumn("dbo.LookupListValues", "ValueSetLoopCount");
            RenameColumn("dbo.LookupListValues", "ServiceSetValue", "OldRawValue");
            DropColumn("dbo.ListValues", "ValueSetLoopCount");
            RenameColumn("dbo.ListValues", "ServiceSetValue", "OldRawValue");
        }
    }
}
