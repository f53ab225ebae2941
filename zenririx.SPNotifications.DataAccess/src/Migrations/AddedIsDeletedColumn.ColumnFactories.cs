/*
 * Builds column definitions for this migration from an EF6 ColumnBuilder: four standalone
 * non-nullable boolean columns and the full column lists of two tables. Each table's columns are
 * created in a fixed order and handed to a positional holder class. The holder keeps them in an
 * object array in that same order, so the position of each builder call decides which slot its
 * column lands in. The methods keep no state and may be called in any order, and each call
 * produces new ColumnModel objects.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Builders;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Data.Entity.Migrations.Model;
    
    public sealed partial class AddedIsDeletedColumn : DbMigration, IMigrationMetadata
    {
        private sealed partial class ColumnFactories
        {
            /// <summary>
            /// The four boolean factories are identical, and each call returns a new required
            /// boolean column rather than one shared instance.
            /// </summary>
            internal ColumnModel BuildBooleanColumn1(ColumnBuilder c)
            {
                return c.Boolean(nullable: false);
            }

            internal ColumnModel BuildBooleanColumn2(ColumnBuilder c)
            {
                return c.Boolean(nullable: false);
            }

            internal ColumnModel BuildBooleanColumn3(ColumnBuilder c)
            {
                return c.Boolean(nullable: false);
            }

            internal ColumnModel BuildBooleanColumn4(ColumnBuilder c)
            {
                return c.Boolean(nullable: false);
            }

            /// <summary>
            /// Twenty-two columns in a fixed order: Columns[0] will be the identity int column and
            /// Columns[21] the nullable int, and moving a call moves its column to another slot.
            /// </summary>
            internal
            MetadataInheritancesColumns
            <
                ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel,
                ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel,
                ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel
            >
            BuildFirstTableColumns(ColumnBuilder c)
            {
                // All the generic arguments are ColumnModel, so the compiler checks only that
                // there are 22 arguments, not which kind of column sits in each slot.
                return
                    new MetadataInheritancesColumns
                    <
                        ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel,
                        ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel,
                        ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel
                    >
                    (
                        c.Int(nullable: false, identity: true),
                        c.String(),
                        c.Boolean(nullable: false),
                        c.Int(),
                        c.Int(),
                        c.String(nullable: false),
                        c.Guid(nullable: false),
                        c.String(),
                        c.String(),
                        c.String(nullable: false, maxLength: 256),
                        c.Guid(nullable: false),
                        c.String(maxLength: 256),
                        c.Guid(nullable: false),
                        c.String(nullable: false, maxLength: 256),
                        c.Guid(nullable: false),
                        c.Guid(nullable: false),
                        c.String(),
                        c.Boolean(nullable: false),
                        c.Boolean(nullable: false),
                        c.Int(nullable: false),
                        c.Long(nullable: false),
                        c.Int()
                    );
            }

            /// <summary>
            /// Nineteen columns in a fixed order; unlike the first table, none of them is an
            /// identity column, and the first slot holds a required Guid.
            /// </summary>
            internal
            ScheduledActionsColumns
            <
                ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel,
                ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel,
                ColumnModel, ColumnModel, ColumnModel
            >
            BuildSecondTableColumns(ColumnBuilder c)
            {
                return
                    new ScheduledActionsColumns
                    <
                        ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel,
                        ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel, ColumnModel,
                        ColumnModel, ColumnModel, ColumnModel
                    >
                    (
                        c.Guid(nullable: false),
                        c.String(nullable: false, maxLength: 256),
                        c.String(nullable: false),
                        c.String(nullable: false),
                        c.DateTime(nullable: false),
                        c.String(),
                        c.String(nullable: false, maxLength: 150),
                        c.String(maxLength: 256),
                        c.String(),
                        c.Guid(nullable: false),
                        c.Guid(nullable: false),
                        c.String(nullable: false),
                        c.DateTime(nullable: false),
                        c.DateTime(nullable: false),
                        c.Int(nullable: false),
                        c.Int(nullable: false),
                        c.Boolean(nullable: false),
                        c.Boolean(nullable: false),
                        c.Int()
                    );
            }
        }
    }
}
