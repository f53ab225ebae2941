using zenririx.SPNotifications.DataAccess.Entities;

/// <summary>
/// The member ExpiredWebHookProcessor calls and the code base misses, written from its call.
/// </summary>
internal sealed partial class ExpiredWebHookProcessor
{
    /// <summary>
    /// Definitions share one SharePoint list subscription when they share its client state: the state key
    /// the subscription was made with (and renewed with, TryWriteChangeLog(changeLog, v.StateKey, ...)),
    /// by which the notifications job finds every definition of a notification.
    /// </summary>
    private static string GetWebhookActionDefinitionSubscriptionKey(WebHookActionDefinition definition)
    {
        return definition.StateKey;
    }
}
