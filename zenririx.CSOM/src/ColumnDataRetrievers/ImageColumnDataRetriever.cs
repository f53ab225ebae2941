/*
 * Handles "Thumbnail" fields. PrepareData queues a load of the list's root folder. GetColumnInfo
 * serializes that folder's server-relative URL as JSON, or returns an empty string if PrepareData
 * never ran.
 */
using Microsoft.SharePoint.Client;

using Newtonsoft.Json;

using zenririx.CSOM.ColumnDataRetrievers.JSONModels;

using System;

namespace zenririx.CSOM.ColumnDataRetrievers
{
    [ColumnDataRetriever("Thumbnail")]
    public class ImageColumnDataRetriever : ColumnDataRetrieverBase
    {
        protected List List;

        public ImageColumnDataRetriever(RetrieveDataInfo info) : base(info)
        {
        }

        public override bool PrepareData(ClientContext context)
        {
            this.List = context.Web.Lists.GetById(this.RetrieveInfo.ListId);
            // Only queues the load; the URL is readable once the context has executed its query.
            context.Load(this.List, l => l.RootFolder);
            return true;
        }

        public override string GetColumnInfo()
        {
            string js = String.Empty;
            if (this.List == null)
            {
                js = base.GetColumnInfo();
            }
            else
            {
                // Newtonsoft uses the property name, giving a one-member object keyed
                // ListServerRelativeUrl.
                js = JsonConvert.SerializeObject(new ImageColumnData()
                {
                    ListServerRelativeUrl = this.List.RootFolder.ServerRelativeUrl
                });
            }
            return js;
        }
    }
}
