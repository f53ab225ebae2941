namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddNonClusteredIndexToActions : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddNonClusteredIndexToActions));
        
        string IMigrationMetadata.Id
        {
            get { return "201808160947326_AddNonClusteredIndexToActions"; }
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
