namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AllowNullsOnNumberValues : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(AllowNullsOnNumberValues));
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
            get { return "201611091244453_AllowNullsOnNumberValues"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AlterColumn("dbo.NumberValues", "Value", c => c.Double());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.NumberValues", "Value", c => c.Double(nullable: false));
        }
    }
}
