/*
 * Renumbers stored action types from the old integer values to those of the current ActionType
 * enum, in the Actions and WebHookActionDefinitions tables. A private enum keeps the old
 * numbering, and one dictionary pairs each current member with its old counterpart. Up and Down
 * both turn that dictionary into a batch of UPDATE statements. Down swaps the two sides of every
 * pair, so both directions use the same 17 mappings.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Collections.Generic;
    using System.Linq;
    using zenririx.SPNotifications.DataAccess.Entities;

    public partial class ChangeActionTypeEnumValues : DbMigration
    {
        /// <summary>
        /// Fixed copy of the numbering the rows held before this migration; its values are cast to
        /// int for the WHERE side in Up and the SET side in Down.
        /// </summary>
        private enum ActionType_Old
        {
            DeleteAggregation = 1,
            InitAggregation = 2,
            RecalculateAggregation = 3,
            DeleteMetadata = 4,
            InitMetadata = 5,
            RecalculateMetadataSource = 6,
            RecalculateMetadataTarget = 7,
            InitCalculatedExpression = 8,
            DeleteCalculatedExpression = 9,
            RecalculateCalculatedExpression = 10,
            SoftDeleteAggregation = 11,
            SoftDeleteMetadata = 12,
            SoftDeleteCalculatedExpression = 13,
            DeleteTriggeredAction = 14,
            InitTriggeredAction = 15,
            RunTriggeredAction = 16,
            SoftDeleteTriggeredAction = 17
        }

        /// <summary>
        /// Keys are unique, so each current value appears once. Rows whose value matches no pair
        /// are left unchanged in both directions.
        /// </summary>
        private static Dictionary<ActionType, ActionType_Old> newToOldActionType =
            new Dictionary<ActionType, ActionType_Old>()
            {
                { ActionType.DeleteAggregation, ActionType_Old.DeleteAggregation },
                { ActionType.DeleteMetadata, ActionType_Old.DeleteMetadata },
                { ActionType.DeleteCalculatedExpression, ActionType_Old.DeleteCalculatedExpression },
                { ActionType.DeleteTriggeredAction, ActionType_Old.DeleteTriggeredAction },
                { ActionType.SoftDeleteAggregation, ActionType_Old.SoftDeleteAggregation },
                { ActionType.SoftDeleteMetadata, ActionType_Old.SoftDeleteMetadata },
                { ActionType.SoftDeleteCalculatedExpression, ActionType_Old.SoftDeleteCalculatedExpression },
                { ActionType.SoftDeleteTriggeredAction, ActionType_Old.SoftDeleteTriggeredAction },
                { ActionType.InitAggregation, ActionType_Old.InitAggregation },
                { ActionType.InitMetadata, ActionType_Old.InitMetadata },
                { ActionType.InitCalculatedExpression, ActionType_Old.InitCalculatedExpression },
                { ActionType.InitTriggeredAction, ActionType_Old.InitTriggeredAction },
                { ActionType.RecalculateAggregation, ActionType_Old.RecalculateAggregation },
                { ActionType.RecalculateMetadataSource, ActionType_Old.RecalculateMetadataSource },
                { ActionType.RecalculateMetadataTarget, ActionType_Old.RecalculateMetadataTarget },
                { ActionType.RecalculateCalculatedExpression, ActionType_Old.RecalculateCalculatedExpression },
                { ActionType.RunTriggeredAction, ActionType_Old.RunTriggeredAction }
            };
        public override void Up()
        {
            // One statement per pair, joined by CRLF into a single batch, for example SET
            // [ActionType]=(int)ActionType.DeleteAggregation WHERE [ActionType]=1.
            var sql = String.Join("\r\n", newToOldActionType.ToList()
                .Select(pair => $"UPDATE [Actions] SET [ActionType]={(int)pair.Key} WHERE [ActionType]={(int)pair.Value}"));
            Sql(sql);

            // The same mapping is applied to the webhook definitions table, which also stores the
            // action type as an integer.
            sql = String.Join("\r\n", newToOldActionType.ToList()
                .Select(pair => $"UPDATE [WebHookActionDefinitions] SET [ActionType]={(int)pair.Key} WHERE [ActionType]={(int)pair.Value}"));
            Sql(sql);
        }

        public override void Down()
        {
            // Key and Value trade places, so rows holding a current value are set back to the old
            // one. For example, rows equal to (int)ActionType.RunTriggeredAction become 16.
            var sql = String.Join("\r\n", newToOldActionType.ToList()
                .Select(pair => $"UPDATE [Actions] SET [ActionType]={(int)pair.Value} WHERE [ActionType]={(int)pair.Key}"));
            Sql(sql);

            sql = String.Join("\r\n", newToOldActionType.ToList()
                .Select(pair => $"UPDATE [WebHookActionDefinitions] SET [ActionType]={(int)pair.Value} WHERE [ActionType]={(int)pair.Key}"));
            Sql(sql);
        }
    }
}
