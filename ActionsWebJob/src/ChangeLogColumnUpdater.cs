/*
 * Buffers and propagates values for one change-log column, identified by changeLogId and
 * fieldName. Values are first collected per item id in pendingValues, either directly or from form
 * updates. ApplyFormUpdates then writes them into the column's type-specific value repository
 * within one UnitOfWork. RecalculateValueSetLoops counts how many times in a row the stored
 * service-set value matches the new raw value, and passes selected values to PropagateChanges.
 * That method collects the columns that depend on this one through metadata inheritance or
 * calculated expressions. UpdateDependentColumn resets a column's values and restarts propagation
 * from it with a new updater. Propagation errors are logged to telemetry and not rethrown.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Factories;
using zenririx.SPNotifications.DataAccess.Repositories.ListValues;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class ChangeLogColumnUpdater
{
    private readonly int changeLogId;
    private readonly string fieldName;
    /// <summary>
    /// Keyed by item id; a later value for the same item replaces the earlier one.
    /// </summary>
    private Dictionary<int, object> pendingValues;

    internal ChangeLogColumnUpdater(int changeLogId, string fieldName)
    {
        this.changeLogId = changeLogId;
        this.fieldName = fieldName;
        pendingValues = new Dictionary<int, object>();
    }

    public void SetPendingValue(int itemId, object value)
    {
        pendingValues[itemId] = value;
    }

    public void SetFormUpdateValues(Dictionary<int, IList<ListItemFormUpdateValue>> formUpdates)
    {
        // Entries with an empty update list leave any existing pending value for that item
        // unchanged.
        formUpdates.ToList().ForEach(SetFormUpdateValue);
    }

    public void ApplyFormUpdates(Dictionary<int, IList<ListItemFormUpdateValue>> formUpdates)
    {
        var context = new FormUpdateContext();
        context.formUpdates = formUpdates;
        context.owner = this;

        using (var unitOfWork = new UnitOfWork())
        {
            var pending = new PendingValuesHolder();
            // The source is a dictionary, so its keys are unique and ToDictionary cannot throw on
            // a duplicate key.
            pending.values = pendingValues
                .Where(context.FilterValue)
                .ToDictionary(SelectKey, SelectValue);

            // If the change log has no matching column, nothing is written and Save is not called.
            var column = unitOfWork.ChangeLogRepository.GetByID(changeLogId).Columns.FirstOrDefault(context.FilterColumn);
            var repositoryFactory = new ListValuesRepositoryFactory(unitOfWork);

            if (column != null)
            {
                // The repository is chosen by the column's field type, so values are read and
                // stored in that type's form.
                var repository = repositoryFactory.GetRepository(column.FieldType);
                var values = repository.GetValues(pending.values.Keys.ToArray(), changeLogId, fieldName);
                // Each loaded value goes through pending.ApplyValue before AddOrUpdate persists
                // the whole array and Save commits it.
                Array.ForEach(values, pending.ApplyValue);
                repository.AddOrUpdate(values);
                unitOfWork.Save();
            }
        }
    }

    public IEnumerable<BaseListValue> RecalculateValueSetLoops(IEnumerable<BaseListValue> values, IListValuesRepository repository)
    {
        // Stored values for all items are loaded in one call and then matched per item, instead of
        // querying once per item.
        var storedValues = repository.GetValues(values.Select(SelectItemId).ToArray(), changeLogId, fieldName);

        foreach (var value in values)
        {
            var holder = new ValueHolder();
            holder.listValue = value;
            var storedValue = storedValues.FirstOrDefault(holder.IsSameItem);

            // An item with no stored row starts from a count of 0 and a null service-set value.
            holder.listValue.ValueSetLoopCount = storedValue?.ValueSetLoopCount ?? 0;
            holder.listValue.ServiceSetValue = storedValue?.ServiceSetValue;

            // For example, with a stored count of 2, a stored service-set value equal to the new
            // raw value gives 3; any other value resets the count to 0.
            if (holder.listValue.ServiceSetValue == holder.listValue.RawValue)
            {
                holder.listValue.ValueSetLoopCount++;
            }
            else
            {
                holder.listValue.ValueSetLoopCount = 0;
            }
        }

        // Propagation finishes before the filtered result is returned.
        var propagatedValues = values.Where(ShouldPropagate).ToArray();
        PropagateChanges(propagatedValues);

        return values.Where(ShouldKeep).ToArray();
    }

    private void PropagateChanges(IEnumerable<BaseListValue> values)
    {
        try
        {
            // An empty input returns before any UnitOfWork is opened; this also ends the recursion
            // started from UpdateDependentColumn.
            if (values.Count() == 0)
            {
                return;
            }

            var context = new ColumnUpdateContext();
            context.owner = this;
            // The using block below disposes this UnitOfWork, including on the early return when
            // the column is missing.
            context.unitOfWork = new UnitOfWork();

            using (context.unitOfWork)
            {
                context.changeLog = context.unitOfWork.ChangeLogRepository.GetByID(changeLogId);
                context.column = context.changeLog.Columns.FirstOrDefault(IsCurrentColumn);
                if (context.column == null)
                {
                    return;
                }

                int[] columnRefIds = context.unitOfWork.ChangeLogRepository.GetChangeLogColumnRefs(context.changeLog)
                    .Where(context.IsColumnReference)
                    .Select(SelectReferenceId)
                    .ToArray();

                var expressions = context.unitOfWork.CalculatedExpressionRepository.GetExpressions(columnRefIds);

                // Names come from metadata inheritance records found by these column references
                // and from calculated expressions on them, joined into one list.
                List<string> dependentColumnNames = context.unitOfWork.MetadataInheritanceRepository.GetMetadatasByTargetColumnsRef(columnRefIds)
                    .Select(SelectMetadataColumnName)
                    .Concat(expressions.Select(SelectExpressionColumnName))
                    .ToList();

                // The ids are stored on the context before the ForEach, so the context holds them
                // when UpdateColumn runs for each name.
                context.valueIds = values.Select(SelectValueId).ToArray();
                dependentColumnNames.ForEach(context.UpdateColumn);

                // This runs inside the same using block, so metadata propagation shares this
                // UnitOfWork.
                PropagateMetadata(context.unitOfWork, context.valueIds, columnRefIds);
            }
        }
        catch (Exception ex)
        {
            // The field name and change log id are attached so the failing column can be
            // identified; the exception is swallowed and callers continue.
            var telemetryInfo = new TelemetryInfo
            {
                Properties =
                {
                    [StringLookupCache.lh(512884508)] = fieldName,
                    [StringLookupCache.lh(512881226)] = changeLogId.ToString()
                }
            };
            TelemetryLogger.TrackException(ex, telemetryInfo);
        }
    }

    private void PropagateMetadata(UnitOfWork unitOfWork, IEnumerable<int> valueIds, int[] columnRefIds)
    {
        var context = new PropagationContext();
        context.unitOfWork = unitOfWork;
        context.valueIds = valueIds;
        context.owner = this;

        // These are metadata records for which this column is the source, whereas the dependent
        // names above were looked up by target.
        var metadatas = context.unitOfWork.MetadataInheritanceRepository.GetMetadatasBySourceColumnsRef(columnRefIds);
        if (metadatas.Count() != 0)
        {
            var lookupValues = metadatas.SelectMany(context.GetLookupValues);
            // The value ids are replaced with lookup ids gathered from every metadata record;
            // ToArray evaluates the lazy SelectMany once.
            context.valueIds = lookupValues.Select(SelectLookupId).ToArray();
            metadatas.ToList().ForEach(context.UpdateTargetColumn);
        }
    }

    private void UpdateDependentColumn(UnitOfWork unitOfWork, ChangeLogColumn column, IEnumerable<int> valueIds)
    {
        // A null column makes the call a no-op.
        if (column == null)
        {
            return;
        }

        var values = new ListValuesRepositoryFactory(unitOfWork)
            .GetRepository(column.FieldType)
            .GetValues(valueIds.ToArray(), column.ChangeLogId, column.FieldName)
            .Where(IsResettable)
            .ToList();

        values.ForEach(ResetValue);
        // Resets are saved before the recursive call, which opens its own UnitOfWork.
        unitOfWork.Save();

        var updater = new ChangeLogColumnUpdater(column.ChangeLogId, column.FieldName);
        // Propagation continues down the chain of dependent columns and stops at a column with no
        // resettable values.
        updater.PropagateChanges(values);
    }

    private void SetFormUpdateValue(KeyValuePair<int, IList<ListItemFormUpdateValue>> formUpdate)
    {
        // Only the first update value per item is used.
        var updateValue = formUpdate.Value.FirstOrDefault();
        if (updateValue != null)
        {
            pendingValues[formUpdate.Key] = updateValue.FieldValue;
        }
    }

    private bool IsCurrentColumn(ChangeLogColumn column)
    {
        // Comparison is case-insensitive through ToLower on both sides.
        return column.FieldName.ToLower() == fieldName.ToLower();
    }

    private sealed partial class PropagationContext
    {
        public UnitOfWork unitOfWork;
        public IEnumerable<int> valueIds;
        public ChangeLogColumnUpdater owner;
    }

    private sealed partial class ValueHolder
    {
        public BaseListValue listValue;
    }

    private sealed class MetadataColumnMatcher
    {
        public MetadataInheritance metadata;

        /// <summary>
        /// Matches a column to the metadata's target column name, ignoring case.
        /// </summary>
        internal bool IsTargetColumn(ChangeLogColumn column)
        {
            return column.FieldName.ToLower() == metadata.TargetColumnName.ToLower();
        }
    }

    private sealed partial class PendingValuesHolder
    {
        public Dictionary<int, object> values;
    }

    private sealed class FieldNameHolder
    {
        public string name;
    }

    private sealed partial class FormUpdateContext
    {
        public Dictionary<int, IList<ListItemFormUpdateValue>> formUpdates;
        public ChangeLogColumnUpdater owner;
        public Func<ListItemFormUpdateValue, bool> predicate;
    }

    private sealed partial class ColumnUpdateContext
    {
        public UnitOfWork unitOfWork;
        public ChangeLogColumn column;
        public ChangeLog changeLog;
        public int[] valueIds;
        public ChangeLogColumnUpdater owner;
    }
}
