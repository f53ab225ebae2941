/*
 * Moves the lookup-column and is-library settings on MetadataInheritances from the source side to
 * the target side by adding Target columns and dropping the Source ones; no values are copied
 * between them.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddTargetLookupAndIsLibraryToMetadata : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MetadataInheritances", "TargetLookupColumnName", c => c.String());
            AddColumn("dbo.MetadataInheritances", "TargetListIsLib", c => c.Boolean(nullable: false));
            DropColumn("dbo.MetadataInheritances", "SourceLookupColumnName");
            DropColumn("dbo.MetadataInheritances", "SourceListIsLib");
        }
        
        public override void Down()
        {
            // Down mirrors Up, adding the Source columns back before dropping the Target ones.
            AddColumn("dbo.MetadataInheritances", "SourceListIsLib", c => c.Boolean(nullable: false));
            AddColumn("dbo.MetadataInheritances", "SourceLookupColumnName", c => c.String());
            DropColumn("dbo.MetadataInheritances", "TargetListIsLib");
            DropColumn("dbo.MetadataInheritances", "TargetLookupColumnName");
        }
    }
}
