/*
 * Rolls back a schema change on four tables. Down first removes the IsDeleted column from
 * MetadataInheritances, ScheduledActions, CalculatedExpressions and Aggregations. It then takes
 * the IsDeleted dynamic filter annotation off each of the same tables, in the same order. The
 * class is a partial Entity Framework 6 code-first migration, and the migrations runner calls Down
 * when the database is moved back past this migration.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Infrastructure.Annotations;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class AddedIsDeletedColumn : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Each DropColumn and AlterTableAnnotations call adds one operation to the migration. They
        /// run in the order written, so all four column drops come before any annotation change.
        /// </summary>
        public override void Down()
        {
            // DropColumn takes a schema-qualified table name and a column name. Dropping IsDeleted
            // throws away every row's deleted flag. Rows that were flagged as deleted are not
            // removed; they stay in the table as ordinary rows with nothing to mark them.
            this.DropColumn("dbo.MetadataInheritances", "IsDeleted");
            this.DropColumn("dbo.ScheduledActions", "IsDeleted");
            this.DropColumn("dbo.CalculatedExpressions", "IsDeleted");
            this.DropColumn("dbo.Aggregations", "IsDeleted");
            // AlterTableAnnotations takes the table's column shape, built through the c builder,
            // and a map of annotation changes. An AnnotationValues whose oldValue is the filter
            // definition and whose newValue is null records that the annotation is removed, not
            // replaced. Here the key names the MetadataInheritance entity and the IsDeleted
            // filter, and the column list leaves out IsDeleted, which matches the table after the
            // drop above.
            this.AlterTableAnnotations(
                            "dbo.MetadataInheritances",
                            c => new
                                {
                                    Id = c.Int(nullable: false, identity: true),
                                    MetadataId = c.Int(nullable: false),
                                    ParentId = c.Int(),
                                    IsActive = c.Boolean(nullable: false, defaultValue: true),
                                    Createdby = c.String(nullable: false, maxLength: 150),
                                    CreatedOn = c.DateTime(nullable: false),
                                    UpdatedBy = c.String(nullable: false, maxLength: 150),
                                    UpdatedOn = c.DateTime(nullable: false),
                                },
                            annotations: new Dictionary<string, AnnotationValues>
                            {
                                { "DynamicFilter_MetadataInheritance_IsDeleted", new AnnotationValues(oldValue: "EntityFramework.DynamicFilters.DynamicFilterDefinition", newValue: null) },
                            });
            
            // Removes the filter annotation from ScheduledActions, whose key is a Guid identity
            // column. The annotation key follows the same pattern: DynamicFilter_, then the
            // singular entity name ScheduledAction, then _IsDeleted. It uses the entity name
            // rather than the plural table name.
            this.AlterTableAnnotations(
                            "dbo.ScheduledActions",
                            c => new
                                {
                                    Id = c.Guid(nullable: false, identity: true),
                                    Name = c.String(nullable: false, maxLength: 150),
                                    SiteId = c.Guid(),
                                    TimerId = c.Guid(nullable: false),
                                    AppId = c.Guid(),
                                    Key = c.String(nullable: false, maxLength: 256),
                                    UniqueKey = c.String(nullable: false, maxLength: 256),
                                    HandlerName = c.String(nullable: false, maxLength: 256),
                                    Data = c.String(nullable: false),
                                    LastRunAt = c.DateTime(nullable: false),
                                    NextRunAt = c.DateTime(nullable: false),
                                    Description = c.String(nullable: false, maxLength: 256),
                                    RecurType = c.Int(nullable: false),
                                    RecurValue = c.Int(nullable: false),
                                    DisableConcurrencyValidation = c.Boolean(nullable: false, defaultValue: false),
                                    InMaintenance = c.Boolean(nullable: false, defaultValue: false),
                                    TimeZone = c.String(),
                                },
                            annotations: new Dictionary<string, AnnotationValues>
                            {
                                { "DynamicFilter_ScheduledAction_IsDeleted", new AnnotationValues(oldValue: "EntityFramework.DynamicFilters.DynamicFilterDefinition", newValue: null) },
                            });
            
            // Removes the CalculatedExpression IsDeleted filter annotation. The annotations
            // dictionary is the only change this call expresses; the column lambda restates the
            // table's shape for the operation, with an integer identity key and a Long RowVersion.
            this.AlterTableAnnotations(
                            "dbo.CalculatedExpressions",
                            c => new
                                {
                                    Id = c.Int(nullable: false, identity: true),
                                    Formula = c.String(nullable: false, maxLength: 256),
                                    Name = c.Guid(nullable: false),
                                    AggregationFunction = c.String(maxLength: 256),
                                    SubFunction = c.String(maxLength: 256),
                                    TypeName = c.String(),
                                    AppId = c.Guid(nullable: false),
                                    SiteId = c.Guid(),
                                    AddedByUserId = c.Guid(nullable: false),
                                    AuthorName = c.String(maxLength: 256),
                                    IsPublic = c.Boolean(defaultValue: true),
                                    IsDeleted = c.Boolean(nullable: false, defaultValue: false),
                                    RowVersion = c.Long(nullable: false),
                                },
                            annotations: new Dictionary<string, AnnotationValues>
                            {
                                { "DynamicFilter_CalculatedExpression_IsDeleted", new AnnotationValues(oldValue: "EntityFramework.DynamicFilters.DynamicFilterDefinition", newValue: null) },
                            });
            
            // Last step: removes the Aggregation IsDeleted filter annotation. Once Down completes,
            // none of the four tables has the IsDeleted column or the matching DynamicFilter
            // annotation.
            this.AlterTableAnnotations(
                            "dbo.Aggregations",
                            c => new
                                {
                                    Id = c.Int(nullable: false, identity: true),
                                    MetadataId = c.Int(nullable: false),
                                    GroupName = c.String(nullable: false, maxLength: 256),
                                    Name = c.Guid(nullable: false),
                                    AggregationFunction = c.String(nullable: false, maxLength: 256),
                                    SubFunction = c.String(),
                                    AppId = c.Guid(nullable: false),
                                    SiteId = c.Guid(),
                                    TypeName = c.String(),
                                    AddedByUserId = c.Guid(nullable: false),
                                    AuthorName = c.String(maxLength: 256),
                                    IsPublic = c.Boolean(nullable: false),
                                    IsDeleted = c.Boolean(nullable: false, defaultValue: false),
                                    RowVersion = c.Long(nullable: false),
                                },
                            annotations: new Dictionary<string, AnnotationValues>
                            {
                                { "DynamicFilter_Aggregation_IsDeleted", new AnnotationValues(oldValue: "EntityFramework.DynamicFilters.DynamicFilterDefinition", newValue: null) },
                            });
            
        }
    }
}
