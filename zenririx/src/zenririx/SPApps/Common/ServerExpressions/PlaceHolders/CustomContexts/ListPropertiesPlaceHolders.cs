/*
 * Resolves "[[@List.X]]" placeholders against the list named by the data source's ListId.
 * PrepareData queues a ClientContext load of a fixed set of list properties and stores the List
 * proxy in SharedData under a per-list key. Evaluate reads that proxy back and picks the value
 * named by the key's last segment, so it relies on the queued load having been executed first.
 * Placeholders for the same list share one cached List because the load is queued only when the
 * key is absent.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.CamlQuery;
using System;
using System.Collections.Generic;
using System.Linq;
using zenririx.SPApps.Common.ServerAPI.Utilities;
using System.Linq.Expressions;
using System.Reflection;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts
{
    [PlaceHolderContextDefinition("Id",
        Key = "[[@List.Id]]",
        ParentContext = typeof(ListPlaceHolderContext)
        )]
    [PlaceHolderContextDefinition("InternalName",
        Key = "[[@List.InternalName]]",
        ParentContext = typeof(ListPlaceHolderContext)
      )]
    [PlaceHolderContextDefinition("ServerRelativeUrl",
        Key = "[[@List.ServerRelativeUrl]]",
        ParentContext = typeof(ListPlaceHolderContext)
      )]
    [PlaceHolderContextDefinition("Title",
        Key = "[[@List.Title]]",
        ParentContext = typeof(ListPlaceHolderContext)
      )]
    [PlaceHolderContextDefinition("Url",
        Key = "[[@List.Url]]",
        ParentContext = typeof(ListPlaceHolderContext)
      )]
    public class ListPropertiesPlaceHolders : PlaceHolderContext
    {
        public ListPropertiesPlaceHolders() : base()
        {

        }

        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            // Returns true only when a new load was queued; false means the list for this ListId
            // is already cached.
            return EnsureLoadCurrentList(context, dataSource);
        }


        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            List list = GetCurrentListData(dataSource);

            // The part after the last dot, without the closing brackets, e.g. "Title" for
            // "[[@List.Title]]".
            string propName = Key.TrimEnd(']').Split('.').Last();


            switch (propName)
            {
                case "ServerRelativeUrl":
                    Value = list.RootFolder.ServerRelativeUrl;
                    break;
                case "Url":
                    {
                        string listUrl = list.RootFolder.ServerRelativeUrl;
                        string hostUrl = UrlUtility.GetHostUrl(dataSource.WebUrl);
                        // The root folder path is server-relative, so only the host part of the
                        // web URL is put in front of it.
                        Value = UrlUtility.CombineUrl(hostUrl, listUrl);
                    }
                    break;
                case "InternalName":
                    {
                        string listUrl = list.RootFolder.ServerRelativeUrl;
                        // Takes the last path segment of the root folder URL, e.g. "Tasks" for a
                        // root folder ending in "/Lists/Tasks"; this can differ from the list
                        // Title.
                        Value = listUrl.Substring(listUrl.LastIndexOf(UrlUtility.UrlPath_Slash) + 1);
                    }
                    break;
                // The three form URL cases go through GetListFormUrl, which makes the
                // server-relative default form URL absolute.
                case "NewFormUrl":
                    {
                        Value = GetListFormUrl(list.DefaultNewFormUrl, dataSource);

                    }
                    break;
                case "EditFormUrl":
                    {
                        Value = GetListFormUrl(list.DefaultEditFormUrl, dataSource);

                    }
                    break;
                case "ViewUrl":
                    {
                        Value = GetListFormUrl(list.DefaultDisplayFormUrl, dataSource);

                    }
                    break;
                // Other names such as Title or Id are read by reflection; the property must exist
                // on List and be among those loaded in EnsureLoadCurrentList.
                default:
                    Type type = list.GetType();
                    PropertyInfo propInfo = type.GetProperty(propName);
                    Value = propInfo.GetValue(list);
                    break;
            }
        }

        public static string GetListFormUrl(string listDefaultFormUrl, ExpressionDataSource dataSource)
        {
            // Null or empty form URLs are returned as they are instead of being joined to the
            // host.
            if (string.IsNullOrEmpty(listDefaultFormUrl))
            {
                return listDefaultFormUrl;
            }
            string hostUrl = UrlUtility.GetHostUrl(dataSource.WebUrl);
            return UrlUtility.CombineUrl(hostUrl, listDefaultFormUrl);
        }


        /// <summary>
        /// Returns the List stored by EnsureLoadCurrentList for this ListId; the as cast yields
        /// null if the stored object is not a List.
        /// </summary>
        public static List GetCurrentListData(ExpressionDataSource dataSource)
        {
            string cachePropId = GetCachedPropertyId(dataSource);

            List listProp = dataSource.SharedData[cachePropId] as List;
            return listProp;
        }

        public static bool EnsureLoadCurrentList(ClientContext context, ExpressionDataSource dataSource)
        {
            bool valuesLoaded = false;

            string cachePropId = GetCachedPropertyId(dataSource);

            // Only the first call per ListId queues a load; later calls for the same list reuse
            // the stored proxy.
            if (!dataSource.SharedData.ContainsKey(cachePropId))
            {

                // GetById and Load only queue requests; the values become readable after the
                // context executes its query.
                List list = context.Web.Lists.GetById(dataSource.ListId);

                // Only these properties are fetched, RootFolder only for ServerRelativeUrl; other
                // List properties read in Evaluate are not loaded by this call.
                context.Load(list,
                    e => e.Title,
                    e => e.Id,
                    e => e.RootFolder.ServerRelativeUrl,
                    e => e.DefaultNewFormUrl,
                    e => e.DefaultEditFormUrl,
                    e => e.DefaultDisplayFormUrl
                    );

                // The proxy is stored before the query runs, so this same object holds the values
                // once the query executes.
                dataSource.SharedData[cachePropId] = list;
                valuesLoaded = true;
            }

            return valuesLoaded;
        }

        private static string GetCachedPropertyId(ExpressionDataSource s)
        {
            if (s != null)
            {
                // The shared prefix followed by the list id gives each list its own cache entry.
                return $"{Prefix_ListPlaceholdersContextData}{s.ListId}";
            }
            return null;
        }
    }
}
