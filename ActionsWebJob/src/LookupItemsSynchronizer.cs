/*
 * Finds, for list items under a root url, the lookup id held in a given field of the top-level
 * folder that contains each item, caching ids by folder key. Use is two-phase. HasItems caches ids
 * the given items already carry; for folder keys not yet cached, it queues a CAML query on the
 * parent list and returns true. The caller must then execute the client context query before
 * calling GetVersionId. GetVersionId merges the loaded folders into the cache and returns the
 * cached id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Common;
using zenririx.SPApps.Common.CamlQuery.Filters;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using CamlView = zenririx.SPApps.Common.CamlQuery.CAML.View;
using CamlFieldRef = zenririx.SPApps.Common.CamlQuery.Common.FieldRef;

/// <summary>
/// Resolves the lookup values of the top level folders of list items.
/// </summary>
internal sealed class LookupItemsSynchronizer : IListItemResolver
{
    private readonly string rootUrl;
    private readonly string fieldName;
    private ListItemCollection pendingItems;
    /// <summary>
    /// Maps folder key to lookup id. A null value means the folder was seen without a usable
    /// lookup; it still counts as known.
    /// </summary>
    private Dictionary<string, int?> lookupIds = new Dictionary<string, int?>();

    internal LookupItemsSynchronizer(string fieldName, string rootUrl)
    {
        this.fieldName = fieldName;
        this.rootUrl = rootUrl;
        this.lookupIds = new Dictionary<string, int?>();
    }

    public string GetRootUrl()
    {
        return this.rootUrl;
    }

    public string GetFieldName()
    {
        return this.fieldName;
    }

    public bool HasItems(ListItemCollection listItems)
    {
        bool loadRequested = false;
        this.CacheLookupIds(listItems);
        // Keys already cached, even with a null id, are not queried again. listItems[0] below is
        // reached only when this list is non-empty.
        List<string> missingKeys = listItems
            .Select(item => this.GetItemKey(item))
            .Distinct()
            .Where(key => !this.lookupIds.ContainsKey(key))
            .ToList();
        if (zenririx.SPNotifications.Common.CollectionHelper.HasContent(missingKeys))
        {
            List parentList = listItems[0].ParentList;
            ClientRuntimeContext context = parentList.Context;
            CamlView view = new CamlView
            {
                Query = new Query
                {
                    Where = new WhereFilter
                    {
                        FilterElement = new OrFilter
                        {
                            FilterElements = missingKeys.Select(this.CreateKeyFilter).ToArray()
                        }
                    }
                },
                ViewFields = new List<CamlFieldRef>
                {
                    new CamlFieldRef { Name = this.GetFieldName() },
                    new CamlFieldRef { Name = StringLookupCache.Get(512880991) }
                }
            };
            view.Query.Where.Normalize();
            string viewXml = view.GetCAML();
            this.pendingItems = parentList.GetItems(new Microsoft.SharePoint.Client.CamlQuery { ViewXml = viewXml });
            // Load only queues the request; pendingItems holds results only after the caller
            // executes the query.
            context.Load(this.pendingItems);
            loadRequested = true;
        }

        return loadRequested;
    }

    public int? GetVersionId(ListItem listItem)
    {
        int? versionId = null;
        // The last queued results are merged once and then dropped. Calling HasItems again before
        // this replaces them unmerged.
        if (this.pendingItems != null)
        {
            this.CacheLookupIds(this.pendingItems);
            this.pendingItems = null;
        }

        string key = this.GetItemKey(listItem);
        int? cachedId;
        if (!string.IsNullOrEmpty(key) && this.lookupIds.TryGetValue(key, out cachedId))
        {
            versionId = cachedId;
        }

        return versionId;
    }

    public string FormatVersionLabel(ListItem listItem, int? versionId)
    {
        string fileRef = this.GetFileRef(listItem);
        return string.Format(StringLookupCache.Get(512884355), versionId.HasValue ? versionId.Value : -1, fileRef);
    }

    public static string StripLeadingPath(string url)
    {
        string result = string.Empty;
        if (!string.IsNullOrEmpty(url))
        {
            int index = url.IndexOf(StringLookupCache.Get(512880977));
            // The result starts two characters after the first occurrence of the looked-up marker.
            // Null or empty input gives an empty string.
            result = url.Substring(index + 2);
        }

        return result;
    }

    private void CacheLookupIds(ListItemCollection listItems)
    {
        foreach (ListItem listItem in listItems)
        {
            // Only folders directly under the root are cached; other items are skipped. A lookup
            // id of 0 is stored as null.
            if (this.IsRootFolderItem(listItem))
            {
                FieldLookupValue lookupValue = listItem.FieldValues[this.GetFieldName()] as FieldLookupValue;
                string key = this.GetItemKey(listItem);
                this.lookupIds[key] = lookupValue != null && lookupValue.LookupId != 0 ? lookupValue.LookupId : (int?)null;
            }
        }
    }

    private string GetFileRef(ListItem listItem)
    {
        return listItem.FieldValues[StringLookupCache.Get(512880991)] as string;
    }

    private bool IsRootFolderItem(ListItem listItem)
    {
        string relativePath = this.GetRelativePath(listItem);
        return !string.IsNullOrEmpty(relativePath)
            && -1 == relativePath.IndexOf(StringLookupCache.Get(512880966))
            && listItem.FileSystemObjectType == FileSystemObjectType.Folder;
    }

    private string GetRelativePath(ListItem listItem)
    {
        string relativePath = string.Empty;
        string fileRef = this.GetFileRef(listItem);
        // The match is case-insensitive and must start at position 0. For example, root "/r" and
        // file ref "/R/x" leave "/x", then "x" after trimming. A file ref outside the root gives
        // an empty string.
        if (fileRef.IndexOf(this.GetRootUrl(), StringComparison.OrdinalIgnoreCase) == 0)
        {
            relativePath = fileRef.Substring(this.GetRootUrl().Length).TrimStart('/');
        }

        return relativePath;
    }

    private string GetItemKey(ListItem listItem)
    {
        string key = string.Empty;
        string relativePath = this.GetRelativePath(listItem);
        if (!string.IsNullOrEmpty(relativePath))
        {
            // The key is the relative path up to the first separator, so every item inside a
            // folder maps to that folder's key. With no separator, the path is the key only for a
            // folder; a file directly under the root gets an empty key.
            int separatorIndex = relativePath.IndexOf(StringLookupCache.Get(512880966));
            if (-1 == separatorIndex)
            {
                if (listItem.FileSystemObjectType == FileSystemObjectType.Folder)
                {
                    key = relativePath;
                }
            }
            else
            {
                key = relativePath.Substring(0, separatorIndex);
            }
        }

        return key;
    }

    private EqualFilter CreateKeyFilter(string key)
    {
        EqualFilter filter = new EqualFilter();
        filter.FieldRef = new CamlFieldRef { Name = StringLookupCache.Get(512880991) };
        // Each filter matches the folder whose full url is the root joined with the key.
        filter.Value = new ExpectedValue { Type = StringLookupCache.Get(512881022), Value = UrlUtility.CombineUrl(this.GetRootUrl(), key) };
        return filter;
    }
}
