namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class AddListUrltoChangeLog : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddListUrltoChangeLog));
        
        string IMigrationMetadata.Id
        {
            get { return "202206231306046_AddListUrltoChangeLog"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
