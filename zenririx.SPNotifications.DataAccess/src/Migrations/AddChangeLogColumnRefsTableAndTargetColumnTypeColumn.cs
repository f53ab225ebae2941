using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Builders;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace zenririx.SPNotifications.DataAccess.Migrations {
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddChangeLogColumnRefsTableAndTargetColumnTypeColumn : DbMigration, IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddChangeLogColumnRefsTableAndTargetColumnTypeColumn));

        string IMigrationMetadata.Id {
            get { return "201612281632414_AddChangeLogColumnRefsTableAndTargetColumnTypeColumn"; }
        }

        string IMigrationMetadata.Source {
            get { return null; }
        }

        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }

        public override void Up() {
            CreateTable(
                "dbo.CEChangeLogColumnReferences",
                c => new 
                    {
                        CalculatedExpressionRefId = c.Int(nullable: false),
                        ChangeLogColumnReferenceRefId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.CalculatedExpressionRefId, t.ChangeLogColumnReferenceRefId })
                .ForeignKey("dbo.CalculatedExpressions", t => t.CalculatedExpressionRefId, cascadeDelete: true)
                .ForeignKey("dbo.ChangeLogColumnReferences", t => t.ChangeLogColumnReferenceRefId, cascadeDelete: true)
                .Index(t => t.CalculatedExpressionRefId)
                .Index(t => t.ChangeLogColumnReferenceRefId);
            
            AddColumn("dbo.CalculatedExpressions", "TargetColumnType", c => c.String(maxLength: 256));
        }
        
        public override void Down() {
            DropForeignKey("dbo.CEChangeLogColumnReferences", "ChangeLogColumnReferenceRefId", "dbo.ChangeLogColumnReferences");
            DropForeignKey("dbo.CEChangeLogColumnReferences", "CalculatedExpressionRefId", "dbo.CalculatedExpressions");
            DropIndex("dbo.CEChangeLogColumnReferences", new[] { "ChangeLogColumnReferenceRefId" });
            DropIndex("dbo.CEChangeLogColumnReferences", new[] { "CalculatedExpressionRefId" });
            DropColumn("dbo.CalculatedExpressions", "TargetColumnType");
            DropTable("dbo.CEChangeLogColumnReferences");
        }
    }
}
