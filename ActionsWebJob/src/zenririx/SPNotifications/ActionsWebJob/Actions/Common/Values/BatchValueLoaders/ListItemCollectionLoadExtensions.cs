using System.Linq;
using Microsoft.SharePoint.Client;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Common.Values.BatchValueLoaders
{
    /// <summary>
    /// Loading of fields a batch of list items needs besides the query's view fields (004's
    /// ActionsBatchValueLoader asks for each plain change log column this way).
    /// </summary>
    public static class ListItemCollectionLoadExtensions
    {
        /// <summary>
        /// Queues the load of the named fields' values of every item of the collection; they are read
        /// at the next ExecuteQuery.
        /// </summary>
        public static void IncludeAdditionalFields(this ListItemCollection items, params string[] fieldNames)
        {
            foreach (var fieldName in fieldNames)
            {
                items.Context.Load(items, collection => collection.Include(item => item[fieldName]));
            }
        }
    }
}
