namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Data.Entity.Infrastructure.Annotations;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddedIsDeletedColumn : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AlterTableAnnotations(
                "dbo.Aggregations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        LanguageFilteringMinimumLevel = c.Int(nullable: false),
                        App = c.String(),
                        CssSelector = c.String(),
                        IsInternal = c.Boolean(nullable: false),
                        MissingListItemCreation = c.Int(),
                        AggFuncName = c.String(nullable: false),
                        ProjectId = c.Guid(nullable: false),
                        TitleDe = c.String(),
                        TitleFr = c.String(),
                        Owner = c.String(nullable: false, maxLength: 256),
                        SourceListId = c.Guid(nullable: false),
                        Site = c.String(maxLength: 256),
                        SourceWebId = c.Guid(nullable: false),
                        AggProperty = c.String(nullable: false, maxLength: 256),
                        TargetListId = c.Guid(nullable: false),
                        TargetWebId = c.Guid(nullable: false),
                        TitleIt = c.String(),
                        Died = c.Boolean(nullable: false),
                        IsLegacyJson = c.Boolean(nullable: false),
                        VersionNumber = c.Int(nullable: false),
                        OptionBits = c.Long(nullable: false),
                        SortOrder = c.Int(),
                    },
                annotations: new Dictionary<string, AnnotationValues>
                {
                    { "DynamicFilter_Aggregation_IsDeleted", new AnnotationValues(oldValue: null, newValue: "EntityFramework.DynamicFilters.DynamicFilterDefinition") },
                });
            
            AlterTableAnnotations(
                "dbo.CalculatedExpressions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 256),
                        ProjectId = c.Guid(nullable: false),
                        Owner = c.String(maxLength: 256),
                        Site = c.String(maxLength: 256),
                        App = c.String(),
                        Expression = c.String(nullable: false),
                        SourceListId = c.Guid(nullable: false),
                        AuthorName = c.String(nullable: false, maxLength: 256),
                        SourceWebId = c.Guid(nullable: false),
                        TargetListId = c.Guid(nullable: false),
                        CssSelector = c.String(),
                        Died = c.Boolean(nullable: false),
                        IsInternal = c.Boolean(nullable: false),
                        LanguageFilteringMinimumLevel = c.Int(nullable: false),
                        OptionBits = c.Long(nullable: false),
                        SortOrder = c.Int(),
                    },
                annotations: new Dictionary<string, AnnotationValues>
                {
                    { "DynamicFilter_CalculatedExpression_IsDeleted", new AnnotationValues(oldValue: null, newValue: "EntityFramework.DynamicFilters.DynamicFilterDefinition") },
                });
            
            AlterTableAnnotations(
                "dbo.ScheduledActions",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Owner = c.String(nullable: false, maxLength: 256),
                        Site = c.String(nullable: false),
                        SourceWeb = c.String(nullable: false),
                        ScheduledTime = c.DateTime(nullable: false),
                        Inclusion = c.String(),
                        MediaType = c.String(nullable: false, maxLength: 150),
                        OwnerSite = c.String(maxLength: 256),
                        TargetWeb = c.String(),
                        ProjectId = c.Guid(nullable: false),
                        SourceListId = c.Guid(nullable: false),
                        SourceListName = c.String(nullable: false),
                        StartTime = c.DateTime(nullable: false),
                        LastRunTime = c.DateTime(nullable: false),
                        DayOfMonth = c.Int(nullable: false),
                        DayOfWeek = c.Int(nullable: false),
                        IsQuiet = c.Boolean(nullable: false),
                        IsRecursive = c.Boolean(nullable: false),
                        Interval = c.Int(),
                    },
                annotations: new Dictionary<string, AnnotationValues>
                {
                    { "DynamicFilter_ScheduledAction_IsDeleted", new AnnotationValues(oldValue: null, newValue: "EntityFramework.DynamicFilters.DynamicFilterDefinition") },
                });
            
            AlterTableAnnotations(
                "dbo.MetadataInheritances",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        App = c.String(),
                        IsInternal = c.Boolean(nullable: false),
                        LanguageFilteringMinimumLevel = c.Int(),
                        MissingListItemCreation = c.Int(),
                        SourceListName = c.String(nullable: false),
                        ProjectId = c.Guid(nullable: false),
                        CssSelector = c.String(),
                        TitleDe = c.String(),
                        Owner = c.String(nullable: false, maxLength: 256),
                        SourceListId = c.Guid(nullable: false),
                        Site = c.String(maxLength: 256),
                        SourceWebId = c.Guid(nullable: false),
                        AuthorName = c.String(nullable: false, maxLength: 256),
                        TargetListId = c.Guid(nullable: false),
                        TargetWebId = c.Guid(nullable: false),
                        TitleFr = c.String(),
                        Died = c.Boolean(nullable: false),
                        IsLegacyJson = c.Boolean(nullable: false),
                        VersionNumber = c.Int(nullable: false),
                        OptionBits = c.Long(nullable: false),
                        SortOrder = c.Int(),
                    },
                annotations: new Dictionary<string, AnnotationValues>
                {
                    { "DynamicFilter_MetadataInheritance_IsDeleted", new AnnotationValues(oldValue: null, newValue: "EntityFramework.DynamicFilters.DynamicFilterDefinition") },
                });
            
            AddColumn("dbo.Aggregations", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.CalculatedExpressions", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.ScheduledActions", "IsDeleted", c => c.Boolean(nullable: false));
            AddColumn("dbo.MetadataInheritances", "IsDeleted", c => c.Boolean(nullable: false));
        }
    }
}
