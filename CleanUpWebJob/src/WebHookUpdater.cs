/*
 * Renews the webhook subscription for one SharePoint list through WebHookManager. It uses the
 * notification URL read from app settings at construction and owns the client context it is given.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.Common.Managers;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed class WebHookUpdater : IDisposable
{
    private readonly ClientContext context;
    private Guid listId;
    private WebHookManager webHookManager;
    private string notificationUrl;

    public WebHookUpdater(ClientContext context, Guid listId)
    {
        this.context = context;
        this.listId = listId;
        notificationUrl = ConfigurationManager.AppSettings[StringTable.Get(-405389236)];
        webHookManager = new WebHookManager(this.context);
    }

    public bool UpdateListWebHook(ChangeLog changeLog, string clientState, DateTime expirationDate)
    {
        bool updated = false;
        try
        {
            updated = webHookManager.UpdateListWebHookAsync(listId.ToString(), changeLog.WebHookId, notificationUrl, clientState, expirationDate);
        }
        catch (Exception ex)
        {
            // Any failure is logged with the webhook id, list id and client state and then
            // reported as false instead of thrown, so callers see the same result as an update
            // that returned false.
            TelemetryLogger.TrackException(ex, new TelemetryInfo
            {
                Properties = new Dictionary<string, string>
                {
                    { StringTable.Get(-405389194), changeLog.WebHookId },
                    { StringTable.Get(-405389290), listId.ToString() },
                    { StringTable.Get(-405389303), clientState }
                }
            });
        }
        return updated;
    }

    public void Dispose()
    {
        // Disposing the updater also disposes the caller's context, so that context must not be
        // used afterwards.
        context?.Dispose();
    }
}
