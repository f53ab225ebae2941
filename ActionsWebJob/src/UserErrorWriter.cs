/*
 * Stores a user error row built from a telemetry property bag. The tenant, calculation id and
 * type, and correlation id are read by key, and missing keys fall back to defaults. The row is
 * saved at once.
 */
using System;
using System.Collections.Generic;

using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

internal static class UserErrorWriter
{
    /// <summary>
    /// Inserts the user error log
    /// </summary>
    /// <param name="db"></param>
    /// <param name="errorMessage"></param>
    /// <param name="logInfo"></param>
    public static void SaveUserError(UnitOfWork db, string errorMessage, TelemetryInfo logInfo)
    {
        db.UserErrorRepository.Insert(new UserError
        {
            TenantId = GetPropertyValue("TenantId", logInfo.Properties),
            CalculationId = GetIntPropertyValue("CalculationId", logInfo.Properties),
            CalculationType = GetIntPropertyValue("CalculationTypeValue", logInfo.Properties),
            ErrorMessage = errorMessage,
            CorrelationId = GetCorrelationId("CorrelationId", logInfo.Properties),
        });

        // The row is saved on every call, so a caller reporting several errors saves once per
        // error.
        db.Save();
    }

    private static string GetPropertyValue(string key,IReadOnlyDictionary<string,string> logInfo)
    {
        string propertyValue;

        if (!logInfo.TryGetValue(key, out propertyValue))
        {
            // A missing key yields an empty string, which the two typed readers below treat as
            // absent.
            propertyValue = string.Empty;
        }
        return propertyValue;
    }

    private static int GetIntPropertyValue(string key, IReadOnlyDictionary<string, string> logInfo)
    {
        var propertyValue = GetPropertyValue(key, logInfo);

        if (string.IsNullOrEmpty(propertyValue))
        {
            // A missing or empty value gives -1, as when the logger had no calculation entity. A
            // value that isn't numeric makes int.Parse throw.
            return -1;
        }

        return int.Parse(propertyValue);
    }

    private static Guid GetCorrelationId(string key, IReadOnlyDictionary<string, string> logInfo)
    {
        var propertyValue = GetPropertyValue(key, logInfo);

        if (string.IsNullOrEmpty(propertyValue))
        {
            // A missing correlation id yields Guid.Empty; a present value must be in a format the
            // Guid constructor accepts.
            return Guid.Empty;
        }

        return new Guid(propertyValue);
    }
}
