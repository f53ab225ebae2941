/*
 * Exception whose message is built from a resource format string with the start and last item IDs;
 * a null ID is formatted as an empty string.
 */
using System;

namespace zenririx.SPNotifications.ActionsWebJob.Exceptions
{
    public class InitNoProgressException : Exception
    {
        public InitNoProgressException(int? startItemId, int? lastItemId) : base(string.Format(Resources.ListItemVersioningResources.NoProgressMessage, startItemId, lastItemId))
        {
        }
    }
}
