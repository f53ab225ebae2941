using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Builders;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace zenririx.SPNotifications.DataAccess.Migrations {
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddedInfoToCalculationsBase : DbMigration, IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddedInfoToCalculationsBase));

        string IMigrationMetadata.Id {
            get { return "201701181359502_AddedInfoToCalculationsBase"; }
        }

        string IMigrationMetadata.Source {
            get { return null; }
        }

        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }

        public override void Up() {
            AddColumn("dbo.Aggregations", "Info", c => c.String());
            AddColumn("dbo.CalculatedExpressions", "Info", c => c.String());
            AddColumn("dbo.MetadataInheritances", "Info", c => c.String());
            DropColumn("dbo.Aggregations", "IsInitialized");
            DropColumn("dbo.Aggregations", "ItemsProcessed");
            DropColumn("dbo.CalculatedExpressions", "IsInitialized");
            DropColumn("dbo.CalculatedExpressions", "ItemsProcessed");
            DropColumn("dbo.MetadataInheritances", "IsInitialized");
            DropColumn("dbo.MetadataInheritances", "ItemsProcessed");
        }
        
        public override void Down() {
            AddColumn("dbo.MetadataInheritances", "ItemsProcessed", c => c.Int(nullable: false));
            AddColumn("dbo.MetadataInheritances", "IsInitialized", c => c.Boolean(nullable: false));
            AddColumn("dbo.CalculatedExpressions", "ItemsProcessed", c => c.Int(nullable: false));
            AddColumn("dbo.CalculatedExpressions", "IsInitialized", c => c.Boolean(nullable: false));
            AddColumn("dbo.Aggregations", "ItemsProcessed", c => c.Int(nullable: false));
            AddColumn("dbo.Aggregations", "IsInitialized", c => c.Boolean(nullable: false));
            DropColumn("dbo.MetadataInheritances", "Info");
            DropColumn("dbo.CalculatedExpressions", "Info");
            DropColumn("dbo.Aggregations", "Info");
        }
    }
}
