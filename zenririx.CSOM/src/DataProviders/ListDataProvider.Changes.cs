using System;

namespace zenririx.CSOM.DataProviders
{
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// What part 004's change log code reads of a list: where its change log starts.
    /// </summary>
    public partial class ListDataProvider
    {
        /// <summary>
        /// The time of the list's last item change (a new change log's token is built from it).
        /// </summary>
        public DateTime GetItemsLastChangeDate(Guid listId)
        {
            var list = GetById(listId);
            Context.Load(list, l => l.LastItemModifiedDate);
            Context.ExecuteQuery();
            return list.LastItemModifiedDate;
        }

        /// <summary>
        /// The list's current change token: a change query started from it sees only later changes.
        /// </summary>
        public ChangeToken GetCurrentChangeToken(Guid listId)
        {
            var list = GetById(listId);
            Context.Load(list, l => l.CurrentChangeToken);
            Context.ExecuteQuery();
            return list.CurrentChangeToken;
        }
    }
}
