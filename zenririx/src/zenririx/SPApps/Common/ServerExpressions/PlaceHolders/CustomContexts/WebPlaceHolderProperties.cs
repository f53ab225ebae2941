/*
 * Resolves the "[[@Web.X]]" placeholders for ServerRelativeUrl, Language, Url and Title against
 * the client context's current web. PrepareData queues a load of the Web and stores it in
 * SharedData under one key shared by all four placeholders. Evaluate then reads the Web back and
 * reads the property named by the key's last segment through reflection. Each attribute's name
 * therefore has to match a Web property.
 */
using Microsoft.SharePoint.Client;
using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.WebSiteContexts;
using System;
using System.Linq;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts
{
    [PlaceHolderContextDefinition("ServerRelativeUrl",
        Key = Key_WebServerRelativeUrl,
        ParentContext = typeof(WebPlaceHolderContext)
    )]
    [PlaceHolderContextDefinition("Language",
        Key = "[[@Web.Language]]",
        ParentContext = typeof(WebPlaceHolderContext)
    )]
    [PlaceHolderContextDefinition("Url",
        Key = Key_WebUrl,
        ParentContext = typeof(WebPlaceHolderContext)
    )]
    [PlaceHolderContextDefinition("Title",
        Key = "[[@Web.Title]]",
        ParentContext = typeof(WebPlaceHolderContext)
    )]
    public class WebPlaceHolderProperties : PlaceHolderContext
    {
        #region Keys
        public const string Key_WebServerRelativeUrl = "[[@Web.ServerRelativeUrl]]";
        public const string Key_WebUrl = "[[@Web.Url]]";
        #endregion Keys

        public WebPlaceHolderProperties() : base()
        {
        }

        public override bool PrepareData(ClientContext context, ExpressionDataSource dataSource, PlaceHoldersContextsProvider placeHoldersProvider)
        {
            if (dataSource.SharedData.ContainsKey(CachePropertyId))
            {
                // A reload is skipped only when the web is cached and its ServerRelativeUrl is
                // already fetched; true is returned whenever a load is queued.
                if (context.Web.IsPropertyAvailable(p => p.ServerRelativeUrl))
                {
                    return false;
                }
            }

            context.Load(context.Web);
            // Stored before the query runs, so the same Web object holds the loaded values
            // afterwards.
            dataSource.SharedData[CachePropertyId] = context.Web;
            return true;
        }

        private string CachePropertyId
        {
            // The text before the first dot plus a prefix; every key starts with "[[@Web", so all
            // four placeholders share one cached web.
            get => $"{Key.Split('.').First()}{Prefix_WebPlaceholdersContextData}";
        }

        protected internal override void Evaluate(ExpressionDataSource dataSource)
        {
            var web = dataSource.SharedData[CachePropertyId] as Web;
            // Reads the property named after the last dot of the key (without the closing brackets)
            // through reflection, from the web loaded in PrepareData.
            var propInfo = web.GetType().GetProperty(Key.TrimEnd(']').Split('.').Last());
            Value = propInfo.GetValue(web);
        }
    }
}
