/*
 * Builds aggregation value models for SharePoint list items, each linked to an aggregation id
 * found through the item's top-level folder. LookupFieldResolver keeps a cache from top-level
 * folder name to the lookup id stored in that folder's relationship column. The calls run in a
 * fixed order. First HasItems caches the folders already in the batch and, for folder names not
 * yet cached, queues a CAML query on the client context without running it. Next the caller runs
 * the context query. Then GetVersionId folds the loaded folders into the cache before its lookup,
 * and BuildValueModels turns each item into a model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using zenririx.SPNotifications.DataAccess.Entities.Aggregations;
using zenririx.SPNotifications.DataAccess.Models;
using View = zenririx.SPApps.Common.CamlQuery.CAML.View;

/// <summary>
/// Turns one aggregation's list items into AggregationValueModel objects, asking the resolver for
/// each item's parent aggregation id and relationship label.
/// </summary>
internal sealed class AggregationValueBuilder
{
    private readonly Aggregation Aggregation;
    private readonly IListItemResolver AggregationIdResolver;

    internal AggregationValueBuilder(Aggregation aggregation,
        IListItemResolver aggregationIdResolver)
    {
        this.Aggregation = aggregation;
        AggregationIdResolver = aggregationIdResolver;
    }

    // returns IsLoaded flag
    public bool LoadLookupItems(ListItemCollection items)
    {
        return AggregationIdResolver.HasItems(items);
    }

    public List<AggregationValueModel> BuildValueModels(ListItemCollection items)
    {
        var models = new List<AggregationValueModel>();
        foreach (var listItem in items)
        {
            var aggregationId = AggregationIdResolver.GetVersionId(listItem);
            // Items whose top-level folder has no cached lookup id get parent id -1.
            var parentId = aggregationId ?? -1;
            var relationshipRawValue = AggregationIdResolver.FormatVersionLabel(listItem, aggregationId);
            models.Add(GetValue(listItem, parentId, relationshipRawValue));
        }
        return models;
    }

    private AggregationValueModel GetValue(ListItem listItem, int parentId, string relationshipRawValue)
    {
        return new AggregationValueModel
        {
            ItemId = listItem.Id,
            Value = string.IsNullOrEmpty(Aggregation.SourceColumnName) ? string.Empty : listItem.FieldValues[Aggregation.SourceColumnName],
            ParentId = parentId,
            AggregationId = Aggregation.Id,
            IsFolder = listItem.FileSystemObjectType == FileSystemObjectType.Folder,
            RelationshipRawValue = relationshipRawValue,
        };
    }
}

/// <summary>
/// Resolves an item's aggregation id from the lookup column on the top-level folder that holds it,
/// caching results per folder name.
/// </summary>
internal sealed class LookupFieldResolver : IListItemResolver
{
    private readonly string relationshipColumnName;
    private readonly string ItemLinkDataBasePath;

    /// <summary>
    /// Keyed by top-level folder name. A null value means the folder was seen without a lookup id,
    /// and ContainsKey still counts it as known, so it is not queried again.
    /// </summary>
    private Dictionary<string, int?> AggregationIds = new Dictionary<string, int?>();
    /// <summary>
    /// Collection queued by HasItems and read by the next GetVersionId, after the caller has run
    /// the context query.
    /// </summary>
    private ListItemCollection ItemsToLoad;

    internal LookupFieldResolver(string relationshipColumnName, string itemLinkDataBasePath)
    {
        this.ItemLinkDataBasePath = itemLinkDataBasePath;
        this.relationshipColumnName = relationshipColumnName;
        this.AggregationIds = new Dictionary<string, int?>();
    }

    public string FieldName()
    {
        return this.relationshipColumnName;
    }

    public string SiteUrl()
    {
        return this.ItemLinkDataBasePath;
    }

    public bool HasItems(ListItemCollection items)
    {
        bool isLoaded = false;
        this.ResolveId(items);

        ListItemCollection itemsToLoad = items;

        // Folder names come from the first path segment after the list URL. Names already in the
        // cache, including those just added by ResolveId from this batch, are skipped.
        var selectedAggregationIdsForLoading = itemsToLoad.Select(item => GetFolderIdByItem(item)).Distinct().Where(aggregationId => !this.AggregationIds.ContainsKey(aggregationId)).ToList();
        if (selectedAggregationIdsForLoading.Any())
        {
            // The list and client context are taken from the first item, so all items are assumed
            // to belong to one list.
            ListItem exampleForLoading = items[0];
            var lookupList = exampleForLoading.ParentList;
            var context = lookupList.Context;
            var caml = new View();

            caml.Query = new Query()
            {
                Where = new WhereFilter()
                {
                    FilterElement = new OrFilter()
                    {
                        FilterElements = selectedAggregationIdsForLoading
                                  .Select(aggregationId => GetFilterByAggregationId(aggregationId))
                                  .ToArray<FilterElement>()
                    }
                }
            };
            // Only the lookup column and FileRef are fetched, which is all ResolveId and the path
            // helpers read.
            caml.ViewFields = new List<FieldRef>()
            {
                new FieldRef() { Name = this.FieldName() },
                new FieldRef() { Name = "FileRef"}
            };
            caml.Query.Where.Normalize();

            var camlResult = caml.GetCAML();

            // Only queued here; the collection is filled when the caller runs the context query.
            this.ItemsToLoad = lookupList.GetItems(new CamlQuery() { ViewXml = camlResult });

            context.Load(this.ItemsToLoad);

            isLoaded = true;
        }

        return isLoaded;
    }

    public int? GetVersionId(ListItem listItem)
    {
        int? aggregationId = default(int?);

        // we just loaded Folders
        if (this.ItemsToLoad != null)
        {
            // if ItemsToLoad exist - all loaded folders is loaded and we should remove it
            // to avoid unnecessary comparings
            this.ResolveId(this.ItemsToLoad);

            this.ItemsToLoad = null;
        }

        // if id was found by folder
        var folderPath = this.GetFolderIdByItem(listItem);

        // Null results when the item has no folder name, the folder is not cached, or the folder
        // has no lookup id.
        if (!string.IsNullOrEmpty(folderPath) && this.AggregationIds.TryGetValue(folderPath, out int? aggId))
        {
            aggregationId = aggId;
        }

        return aggregationId;
    }

    public string FormatVersionLabel(ListItem item, int? aggregationId)
    {
        string fieldValue = this.GetItemLinkColumnValue(item);
        // For example, id 7 and FileRef "/s/L/F1/Doc" give "7-/s/L/F1/Doc"; a null id gives "-1-/s/L/F1/Doc".
        var relationshipRawValue = string.Format("{0}-{1}", aggregationId ?? -1, fieldValue);
        return relationshipRawValue;
    }

    /// <summary>
    /// Drops everything up to and including the first "(" and the character after it. For example,
    /// "x(-y" gives "y". With no "(" the first character is dropped, so "abc" gives "bc", and null
    /// or empty gives empty.
    /// </summary>
    public static string StripLookupPrefix(string folderPath)
    {
        var result = string.Empty;
        if(!string.IsNullOrEmpty(folderPath))
        {
            var lastOpenedBracketIndex = folderPath.IndexOf("(");
            result = folderPath.Substring(lastOpenedBracketIndex + 2);
        }
        return result;
    }

    /// <summary>
    /// Matches a folder by its name (FileLeafRef), as Text. The query has no scope, so only the
    /// items of the list's root folder are matched: the top-level folders.
    /// </summary>
    private EqualFilter GetFilterByAggregationId(string aggregationId)
    {
        return new EqualFilter
        {
            FieldRef = new FieldRef()
            {
                Name = "FileLeafRef"
            },
            Value = new ExpectedValue()
            {
                Type = "Text",
                Value = aggregationId
            }
        };
    }

    /// <summary>
    /// Returns the item's server-relative path (FileRef) after the list URL as the configuration
    /// stores it, e.g. list "Lists/L" and value "/s/Lists/L/F1/x" give "F1/x". It is empty unless
    /// the value holds the list URL, compared case-insensitively.
    /// </summary>
    private string GetItemLinkColumnPath(ListItem item)
    {
        string result = string.Empty;
        string path = GetItemLinkColumnValue(item);
        // Both slashes keep the match to whole path segments: SiteUrl "Lists/L/" becomes
        // "/Lists/L/", which does not match inside "/Lists/L2/".
        string listUrl = "/" + this.SiteUrl().Trim('/') + "/";
        int index = path.IndexOf(listUrl, StringComparison.OrdinalIgnoreCase);

        if (index != -1)
        {
            result = path.Substring(index + listUrl.Length);
        }
        return result;
    }

    private string GetItemLinkColumnValue(ListItem item)
    {
        var result = item.FieldValues["FileRef"] as string;
        return result;
    }

    /// <summary>
    /// For example, path "F1/x" gives "F1". Path "F1" gives "F1" only when the item is itself a
    /// folder, otherwise empty. An item outside the list URL also gives empty.
    /// </summary>
    private string GetFolderIdByItem(ListItem item)
    {
        var resultId = string.Empty;

        // get folder path
        string folderPath = GetItemLinkColumnPath(item);

        // if folder path is not empty
        if (!string.IsNullOrEmpty(folderPath))
        {
            int index = folderPath.IndexOf("/");

            if (index == -1)
            {
                // if item is a folder
                // we will get it
                if (item.FileSystemObjectType == FileSystemObjectType.Folder)
                    resultId = folderPath;
            }
            else
            {
                resultId = folderPath.Substring(0, index);
            }
        }

        return resultId;
    }

    /// <summary>
    /// Only top-level folders are cached, each under its own name. A lookup id of 0 or a missing
    /// lookup value is stored as null.
    /// </summary>
    private void ResolveId(ListItemCollection itemsToLoad)
    {
        // cache Folders ids for imroving prformance for Folders and for Items
        foreach (var loadedItem in itemsToLoad)
        {
            if (this.IsTopLevelFolder(loadedItem))
            {
                var idField = loadedItem.FieldValues[this.FieldName()] as FieldLookupValue;
                if (idField != null && idField.LookupId != 0)
                {
                    this.AggregationIds[GetFolderIdByItem(loadedItem)] = idField.LookupId;
                }
                else
                {
                    this.AggregationIds[GetFolderIdByItem(loadedItem)] = null;
                }
            }
        }
    }

    private bool IsTopLevelFolder(ListItem item)
    {
        string folderPath = GetItemLinkColumnPath(item);
        return !string.IsNullOrEmpty(folderPath)
            && folderPath.IndexOf("/") == -1
            && item.FileSystemObjectType == FileSystemObjectType.Folder;
    }
}
