using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;

/// <summary>
/// The rest of ChangeLogColumnUpdater: the selectors and filters its queries use, written from the
/// calls in ChangeLogColumnUpdater.cs.
/// </summary>
internal sealed partial class ChangeLogColumnUpdater
{
    // A value the service set and then read back unchanged this many times in a row is a loop: it is
    // not processed further, and the columns that depend on it are reset instead.
    private static bool ShouldKeep(BaseListValue value)
    {
        return value.ValueSetLoopCount < AppConfig.MaxExpressioinLoopCount;
    }

    private static bool ShouldPropagate(BaseListValue value)
    {
        return !ShouldKeep(value);
    }

    // A dependent value is reset when it carries the loop state of a value the service set.
    private static bool IsResettable(BaseListValue value)
    {
        return value.ServiceSetValue != null || value.ValueSetLoopCount > 0;
    }

    private static void ResetValue(BaseListValue value)
    {
        value.ServiceSetValue = null;
        value.ValueSetLoopCount = 0;
    }

    private static int SelectKey(KeyValuePair<int, object> pendingValue)
    {
        return pendingValue.Key;
    }

    private static object SelectValue(KeyValuePair<int, object> pendingValue)
    {
        return pendingValue.Value;
    }

    private static int SelectItemId(BaseListValue value)
    {
        return value.ItemId;
    }

    private static int SelectValueId(BaseListValue value)
    {
        return value.ItemId;
    }

    private static int SelectLookupId(LookupListValue value)
    {
        return value.ItemId;
    }

    private static int SelectReferenceId(ChangeLogColumnReference reference)
    {
        return reference.Id;
    }

    private static string SelectMetadataColumnName(MetadataInheritance metadata)
    {
        return metadata.TargetColumnName;
    }

    private static string SelectExpressionColumnName(CalculatedExpression expression)
    {
        return expression.TargetColumnName;
    }

    private sealed partial class FormUpdateContext
    {
        // A pending value counts only when the item's form update went through without an error.
        internal bool FilterValue(KeyValuePair<int, object> pendingValue)
        {
            predicate = update => !update.HasException;
            return formUpdates.TryGetValue(pendingValue.Key, out var updates) && updates != null && updates.Any(predicate);
        }

        internal bool FilterColumn(ChangeLogColumn column)
        {
            return owner.IsCurrentColumn(column);
        }
    }

    private sealed partial class PendingValuesHolder
    {
        // Records the value the service wrote, which RecalculateValueSetLoops compares with the next raw value.
        internal void ApplyValue(BaseListValue value)
        {
            if (values.TryGetValue(value.ItemId, out var written))
            {
                value.ServiceSetValue = Convert.ToString(written);
            }
        }
    }

    private sealed partial class ValueHolder
    {
        internal bool IsSameItem(BaseListValue storedValue)
        {
            return storedValue.ItemId == listValue.ItemId;
        }
    }

    private sealed partial class ColumnUpdateContext
    {
        internal bool IsColumnReference(ChangeLogColumnReference reference)
        {
            return reference.ChangeLogColumnId == column.Id;
        }

        // A dependent column of the same change log, found by name as the column itself is.
        internal void UpdateColumn(string columnName)
        {
            var holder = new FieldNameHolder { name = columnName };
            var dependentColumn = changeLog.Columns.FirstOrDefault(c => c.FieldName.ToLower() == holder.name.ToLower());
            owner.UpdateDependentColumn(unitOfWork, dependentColumn, valueIds);
        }
    }

    private sealed partial class PropagationContext
    {
        // The target list's lookup values that point at the changed source items.
        internal IEnumerable<LookupListValue> GetLookupValues(MetadataInheritance metadata)
        {
            if (metadata.TargetChangeLogColumnRef == null)
            {
                return Enumerable.Empty<LookupListValue>();
            }

            return unitOfWork.LookupListValuesRepository.GetItemsValuesByParentIds(valueIds.ToArray(),
                metadata.TargetChangeLogColumnRef.GetChangeLogId(), metadata.TargetLookupColumnName);
        }

        internal void UpdateTargetColumn(MetadataInheritance metadata)
        {
            if (metadata.TargetChangeLogColumnRef == null)
            {
                return;
            }

            var matcher = new MetadataColumnMatcher { metadata = metadata };
            var targetColumn = unitOfWork.ChangeLogRepository.GetByID(metadata.TargetChangeLogColumnRef.GetChangeLogId())
                .Columns.FirstOrDefault(matcher.IsTargetColumn);
            owner.UpdateDependentColumn(unitOfWork, targetColumn, valueIds);
        }
    }
}
