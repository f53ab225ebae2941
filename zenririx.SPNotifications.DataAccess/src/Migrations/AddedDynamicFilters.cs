using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
	
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddedDynamicFilters : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddedDynamicFilters));

        string IMigrationMetadata.Id
        {
            get { return "201703151236122_AddedDynamicFilters"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            AlterTableAnnotations(
                "dbo.Actions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        Guid = c.Guid(nullable: false),
                        Digit = c.Int(nullable: false),
                        Status = c.Int(nullable: false),
                        RegName = c.String(nullable: false),
                        ActionData = c.String(),
                        RetryCount = c.Int(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        Created = c.DateTime(),
                    },
                annotations: new Dictionary<string, AnnotationValues>
                {
                    { "DynamicFilter_Action_IsDeleted", new AnnotationValues(oldValue: null, newValue: "EntityFramework.DynamicFilters.DynamicFilterDefinition") },
                });
            
        }
        
        public override void Down()
        {
            AlterTableAnnotations(
                "dbo.Actions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CustomerId = c.Int(nullable: false),
                        Guid = c.Guid(nullable: false),
                        Digit = c.Int(nullable: false),
                        Status = c.Int(nullable: false),
                        RegName = c.String(nullable: false),
                        ActionData = c.String(),
                        RetryCount = c.Int(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        Created = c.DateTime(),
                    },
                annotations: new Dictionary<string, AnnotationValues>
                {
                    { "DynamicFilter_Action_IsDeleted", new AnnotationValues(oldValue: "EntityFramework.DynamicFilters.DynamicFilterDefinition", newValue: null) },
                });
            
        }
    }
}
