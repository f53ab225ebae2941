/*
 * Resolves "[[@Site.ServerRelativeUrl]]" and "[[@Site.Url]]" against the client context's site
 * collection. PrepareData queues a load of the Site and stores it in SharedData under a key shared
 * by both placeholders. Evaluate then reads the Site back and reads the property named by the
 * key's last segment through reflection. Each attribute's name therefore has to match a Site
 * property.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts;
using System;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts
{
    [PlaceHolderContextDefinition("ServerRelativeUrl",
        Key = Key_SiteServerRelativeUrl,
        ParentContext = typeof(SitePlaceHolderContext)
    )]
    [PlaceHolderContextDefinition("Url",
        Key = Key_SiteUrl,
        ParentContext = typeof(SitePlaceHolderContext)
    )]
    public class SitePropertiesPlaceHolders : PlaceHolderContext
    {

        #region Keys
        public const string Key_SiteServerRelativeUrl = "[[@Site.ServerRelativeUrl]]";
        public const string Key_SiteUrl = "[[@Site.Url]]";
        #endregion Keys

        public SitePropertiesPlaceHolders() : base()
        {
        }

        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            if (dataSource.SharedData.ContainsKey(CachePropertyId))
            {
                // A reload is skipped only when the site is cached and its ServerRelativeUrl is
                // already fetched; otherwise the whole Site is queued again and true is returned.
                if (context.Site.IsPropertyAvailable(p => p.ServerRelativeUrl))
                {
                    return false;
                }
            }

            context.Load(context.Site);
            // Stored before the query runs, so the same Site object holds the loaded values
            // afterwards.
            dataSource.SharedData[CachePropertyId] = context.Site;
            return true;
        }

        private string CachePropertyId
        {
            // The text before the first dot plus a prefix, so both site keys map to one
            // "[[@Site"-based entry.
            get => $"{Key.Split('.').First()}{Prefix_SitePlaceholdersContextData}";
        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            var site = dataSource.SharedData[CachePropertyId] as Site;
            // Reads the property named after the last dot of the key (without the closing brackets)
            // through reflection.
            var propInfo = site.GetType().GetProperty(Key.TrimEnd(']').Split('.').Last());
            Value = propInfo.GetValue(site);
        }
    }
}
