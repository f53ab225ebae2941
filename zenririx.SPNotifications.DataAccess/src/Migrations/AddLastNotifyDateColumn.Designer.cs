namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddLastNotifyDateColumn : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddLastNotifyDateColumn));
        
        string IMigrationMetadata.Id {
            get { return "202403071029202_AddLastNotifyDateColumn"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
