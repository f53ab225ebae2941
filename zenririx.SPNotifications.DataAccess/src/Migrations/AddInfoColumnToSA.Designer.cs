namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddInfoColumnToSA : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddInfoColumnToSA));
        
        string IMigrationMetadata.Id {
            get { return "202509090936222_AddInfoColumnToSA"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
