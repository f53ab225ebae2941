/*
 * Base for loaders that work through list items in batches, holding the client context, a list
 * items data provider built on it, the logger and the batch parameters. HandleProcessError builds
 * telemetry describing the batch query that failed.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.DataProviders;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation
{
    public abstract class BaseBatchValueLoader
    {
        protected readonly ILogger logger;
        protected ListItemsDataProvider provider;
        readonly BatchListItemsParameters parameters;
        protected ClientContext context;
        private Action<ListItem> onItemProcessed;

        protected BaseBatchValueLoader(ClientContext context, BatchListItemsParameters parameters, ILogger logger)
        {
            this.context = context;
            this.logger = logger;
            this.provider = new ListItemsDataProvider(context, null);
            this.parameters = parameters;
        }

        public BatchListItemsParameters Parameters => parameters;

        public Action<ListItem> OnItemProcessed
        {
            get
            {
                return this.onItemProcessed;
            }
            set
            {
                this.onItemProcessed = value;
            }
        }

        public virtual TelemetryInfo HandleProcessError()
        {
            TelemetryInfo info = new TelemetryInfo();
            info.Properties[SPLimitExceedsExceptioConstants.ID] = SPLimitExceedsExceptioConstants.SOURCE;
            var xml = Parameters.Xml;
            // Long query XML is shortened around its <Ideq> part. Example: length 8000, <Ideq> at
            // 300 and last </In> at 7900 keep chars 0 to 499, then ..., then from 7800 to the end;
            // <Ideq> at 0 or missing leaves it whole, and a missing </In> appends the whole XML
            // after the ellipsis.
            if(5000 < xml.Length)
            {
                int idx1 = xml.IndexOf("<Ideq>", StringComparison.OrdinalIgnoreCase);
                if(0 < idx1)
                {
                    int idx2 = xml.LastIndexOf("</In>", StringComparison.OrdinalIgnoreCase);
                    xml = xml.Substring(0, Math.Min(idx1 + 200, xml.Length)) + "..." + xml.Substring(Math.Max(0, idx2 - 100));
                }
            }
            info.Properties[SPLimitExceedsExceptioConstants.XML] = xml;
            // A null position is reported as N/A.
            info.Properties[SPLimitExceedsExceptioConstants.PAGINGINFO] = Parameters.Position != null ? Parameters.Position.PagingInfo : "N/A";
            info.Properties[SPLimitExceedsExceptioConstants.LISTID] = Parameters.ListId.ToString();
            return info;
        }
    }
}
