/*
 * Turns failed form update values into error records. Each item id maps to its update values, and
 * every value with an error message is handled on its own. It is logged as a telemetry event, then
 * stored as a user error through UserErrorWriter with the same log properties. As a result, the
 * tenant and calculation keys the task logger supplies reach the database row.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess;

/// <summary>
/// Reports the errors of list item form updates
/// </summary>
internal sealed class FormUpdateErrorReporter
{
    private readonly ILogger _taskLogger;
    private readonly UnitOfWork _dbContext;

    /// <summary>
    /// Builds a new instance of the FormUpdateErrorReporter class.
    /// </summary>
    internal FormUpdateErrorReporter(ILogger taskLogger, UnitOfWork dbContext)
    {
        _taskLogger = taskLogger;
        _dbContext = dbContext;
    }
    
    /// <summary>
    /// Logs and insert user errors for broken/erroneous item refreshes
    /// </summary>
    /// <param name="dataToSave"></param>
    public void ReportFormUpdateErrors(Dictionary<int, IList<ListItemFormUpdateValue>> dataToSave)
    {
        // Without a logger, broken values are neither logged nor saved to the database, since the
        // saved row is built from the log info.
        if (_taskLogger != null && dataToSave.Any())
        {
            foreach (var item in dataToSave)
            {
                // Only values with a non-empty ErrorMessage count as broken; items whose values
                // all succeeded produce nothing.
                var brokenRelations = item.Value.Where(s => !string.IsNullOrEmpty(s.ErrorMessage)).ToList();

                foreach (var brokenRelation in brokenRelations)
                {
                    var logInfo = _taskLogger.GetLogInfo();
                    logInfo.Properties["ListItemId"] = item.Key.ToString();
                    logInfo.Properties["BrokenFieldErrorMessage"] = brokenRelation.ErrorMessage;
                    logInfo.Properties["BrokenFieldName"] = brokenRelation.FieldName;
                    logInfo.Properties["BrokenFieldValue"] = brokenRelation.FieldValue;
                    logInfo.Properties["BrokenFieldType"] = brokenRelation.TypeId;

                    _taskLogger.LogEvent("Items recalculation violated one or more relationships", logInfo);

                    var message = string.Format("There are broken lookup values. Error '{0}' for item id {1}", brokenRelation.ErrorMessage, item.Key);

                    // SaveUserError calls Save on every call, so three broken values mean three
                    // separate database saves.
                    UserErrorWriter.SaveUserError(_dbContext, message, logInfo);
                }
            }
        }
    }
}
