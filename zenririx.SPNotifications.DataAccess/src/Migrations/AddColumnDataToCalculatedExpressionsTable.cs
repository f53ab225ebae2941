using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Builders;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace zenririx.SPNotifications.DataAccess.Migrations {
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddColumnDataToCalculatedExpressionsTable : DbMigration, IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddColumnDataToCalculatedExpressionsTable));

        string IMigrationMetadata.Id {
            get { return "201701101539589_AddColumnDataToCalculatedExpressionsTable"; }
        }

        string IMigrationMetadata.Source {
            get { return null; }
        }

        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }

        public override void Up() {
            AddColumn("dbo.CalculatedExpressions", "TargetColumnData", c => c.String());
        }
        
        public override void Down() {
            DropColumn("dbo.CalculatedExpressions", "TargetColumnData");
        }
    }
}
