using System;
using System.Collections.Generic;
using Action = zenririx.SPNotifications.DataAccess.Entities.Action;
using Field = Microsoft.SharePoint.Client.Field;

/// <summary>
/// The helpers ExpiredCalculatedExpressionCleanup calls, missing from the code base, written from their calls.
/// </summary>
internal sealed partial class ExpiredCalculatedExpressionCleanup
{
    /// <summary>A finished action that is not soft-deleted.</summary>
    private static bool IsCleanupCandidate(Action action)
    {
        return !action.IsDeleted;
    }

    /// <summary>Finished (else created) before the cutoff; an action with neither time is not older.</summary>
    private static bool IsOlderThan(Action action, DateTime cutoff)
    {
        DateTime? time = action.FinishTime ?? action.CreatedTime;
        return time.HasValue && time.Value < cutoff;
    }

    /// <summary>Placeholders name fields by internal name (as CalculatedExpressionMessagesCleaner compares).</summary>
    private static string GetFieldName(Field field)
    {
        return field.InternalName;
    }

    private static bool IsMissingField(List<string> fieldNames, string fieldName)
    {
        return !fieldNames.Contains(fieldName);
    }
}
