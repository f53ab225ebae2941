namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class Extend3rdPartyAPIKeysTable : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Extend3rdPartyAPIKeysTable));
        
        string IMigrationMetadata.Id
        {
            get { return "202012111447081_Extend3rdPartyAPIKeysTable"; }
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
