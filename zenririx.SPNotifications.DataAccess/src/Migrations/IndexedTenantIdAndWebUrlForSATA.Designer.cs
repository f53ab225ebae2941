namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.5.1")]
    public sealed partial class IndexedTenantIdAndWebUrlForSATA : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(IndexedTenantIdAndWebUrlForSATA));
        
        string IMigrationMetadata.Id
        {
            get { return "202609210803371_IndexedTenantIdAndWebUrlForSATA"; }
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
