namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddDataJSONToTriggeredAction : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddDataJSONToTriggeredAction));
        
        string IMigrationMetadata.Id {
            get { return "202511131050205_AddDataJSONToTriggeredAction"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
