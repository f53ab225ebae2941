using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPNotifications.ActionsWebJob.Actions.Common.Calculating;
using zenririx.CSOM.DataProviders;
using Microsoft.SharePoint.Client;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;

/// <summary>
/// Handles the changelog record lifecycle (get or insert)
/// </summary>
internal sealed partial class ChangeLogSynchronizer
{
    /// <summary>
    /// DB entities access layer
    /// </summary>
    protected UnitOfWork unitOfWork;

    readonly ClientContext _clientContext;

    internal ChangeLogSynchronizer(UnitOfWork context, ClientContext clientContext)
    {
        this.unitOfWork = context;
        this._clientContext = clientContext;
    }

    /// <summary>
    /// Gets the list of changelog columns references according to the list configuration metadata (view fields) and the database registred columns.
    /// </summary>
    /// <param name="listsData"></param>
    /// <param name="columnReferences"></param>
    /// <returns></returns>
    public List<ChangeLogColumnReference> SyncColumnReferences(List<ListDataInfo> listsData, List<ChangeLogColumnReference> columnReferences)
    {
        var changeLogColumnReferences = new List<ChangeLogColumnReference>();
        foreach (var listData in listsData)
        {
            // This runs even when every column is already referenced, so a list without a
            // changelog still gets a baseline one.
            var changeLog = GetListChangeLog(listData);

            foreach (var viewField in listData.Columns)
            {
                // A reference counts as present only when list id, list url, field name and
                // related list url all match; a column missing any match gets a new reference.
                if (!columnReferences
                    .Any(s =>
                        s.ChangeLogColumn.ChangeLog.ListId == listData.ListId && s.ChangeLogColumn.ChangeLog.ListUrl == listData.ListUrl
                        && s.ChangeLogColumn.FieldName == viewField.FieldName
                        && s.ChangeLogColumn.RelatedListUrl == viewField.RelatedListUrl))
                {
                    var refreshColumn = new ChangeLogColumn
                    {
                        FieldName = viewField.FieldName,
                        FieldType = viewField.FieldType,
                        RelatedListId = viewField.RelatedListId,
                        RelatedListUrl = viewField.RelatedListUrl
                    };

                    // The new reference is dated from the changelog token ticks, so it starts from
                    // the changelog's current position.
                    var columnReference = unitOfWork.ChangeLogRepository.AddColumnReference(changeLog.TenantId,
                           changeLog.ListId, changeLog.ListUrl, refreshColumn, new DateTime(changeLog.GetTokenTicks()), changeLog);

                    changeLogColumnReferences.Add(columnReference);
                }
            }

        }

        // Only newly added references are returned, not the existing ones passed in.
        return changeLogColumnReferences;
    }


    /// <summary>
    /// Obtains the list change log to use
    /// </summary>
    /// <param name="listData"></param>
    /// <returns></returns>
    private ChangeLog GetListChangeLog(ListDataInfo listData)
    {
        var changeLog = unitOfWork.ChangeLogRepository.GetBySourceListIdAndTenant(listData.ListId, listData.TenantId, listData.ListUrl);

        if (changeLog == null)
        {
            changeLog = GetBaseLineChangeLog(listData);
        }
        return changeLog;
    }

    /// <summary>
    /// Obtains the first token of the list change. Only required when there is no changelog.
    /// Creates the first changelog.
    /// </summary>
    /// <param name="listData"></param>
    /// <returns></returns>
    private ChangeLog GetBaseLineChangeLog(ListDataInfo listData)
    {
        // The baseline token is the list's last item change date, so earlier changes are not
        // replayed.
        var changetoken = new ListDataProvider(_clientContext).GetItemsLastChangeDate(listData.ListId);

        var created = unitOfWork.ChangeLogRepository.Add(listData.TenantId, listData.ListId, listData.ListUrl, changetoken, false);
                    
        return created;
    }

    /// <summary>
    /// Obtains the current token value and wraps it in a new changelog
    /// </summary>
    /// <param name="listData"></param>
    /// <returns></returns>
    public ChangeLog AddChangeLog(ListDataInfo listData)
    {
        // Unlike the baseline, this takes the live change token, and the record is added without a
        // save here.
        var currentTokenValue = new ListDataProvider(_clientContext).GetCurrentChangeToken(listData.ListId);

        ChangeLog changeLog = new ChangeLog
        {
            LastChangeToken = currentTokenValue.StringValue,
            TenantId = listData.TenantId,
            ListId = listData.ListId,
            ListUrl = listData.ListUrl
        };

        unitOfWork.ChangeLogRepository.Add(changeLog);

        return changeLog;
    }
}
