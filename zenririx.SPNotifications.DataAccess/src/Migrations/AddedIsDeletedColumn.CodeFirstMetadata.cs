/*
 * Gives Entity Framework the identity and the stored model snapshot of the AddedIsDeletedColumn
 * migration through explicit IMigrationMetadata members, reading the target model from this
 * class's resources.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddedIsDeletedColumn : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        /// <summary>
        /// The lookup is keyed to this class's type, so Target reads from the resource set bundled
        /// with this migration.
        /// </summary>
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AddedIsDeletedColumn));
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            // Entity Framework orders and records applied migrations by this identifier, so
            // changing it makes the migration look unapplied.
            get { return "201806260940296_AddedIsDeletedColumn"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            // Yields null when the resources hold no "Target" entry.
            get { return Resources.GetString("Target"); }
        }
    }
}
