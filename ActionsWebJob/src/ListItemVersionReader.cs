/*
 * Holds the client context and change log that a version reader works with, both set once by the
 * constructor. It also declares a shared array naming three fields: UI version number, UI version
 * label and moderation status.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.Common.TriggeringActions;
using zenririx.SPNotifications.DataAccess.Entities;

internal sealed partial class ListItemVersionReader
{
    private ChangeLog changeLog;
    private ClientContext clientContext;

    internal ListItemVersionReader(ClientContext context, ChangeLog changeLog)
    {
        SetChangeLog(changeLog);
        SetClientContext(context);
    }

    /// <summary>
    /// Static, so one array is shared by every reader.
    /// </summary>
    public static string[] VersionFields = new string[]
    {
        TriggerringActionsFieldConstants.FIELD_UIVersionNumber,
        TriggerringActionsFieldConstants.FIELD_UIVersionLabel,
        TriggerringActionsFieldConstants.FIELD_ModerationStatus
    };

    private ChangeLog GetChangeLog()
    {
        return changeLog;
    }

    private void SetChangeLog(ChangeLog value)
    {
        changeLog = value;
    }

    private ClientContext GetClientContext()
    {
        return clientContext;
    }

    private void SetClientContext(ClientContext value)
    {
        clientContext = value;
    }
}
