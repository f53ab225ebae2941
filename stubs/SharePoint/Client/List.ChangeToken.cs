// Stands in for Microsoft.SharePoint.Client.List.CurrentChangeToken (SharePoint client library): the
// token of the latest change in the site's change log, so a change query started from it returns only
// the changes made afterwards (part 004's ChangeLogSynchronizer.AddChangeLog).
using System;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public partial class List
    {
        public ChangeToken CurrentChangeToken
        {
            get
            {
                var last = Ctx.SiteData.Changes.OrderBy(c => c.Token).LastOrDefault();
                long number = last == null ? 0 : last.Token;
                long ticks = last == null ? DateTime.UtcNow.Ticks : last.Time.Ticks;
                return new ChangeToken { StringValue = $"1;3;{Data.Id};{ticks};{number}" };
            }
        }
    }
}
