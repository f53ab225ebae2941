/*
 * Keeps webhook action definitions, each tied to a state key, a source id, an action type and an
 * optional expiration date. The queries select by key, by source, by action types or by expiration
 * window. AddOrUpdate upserts one definition for each matching key, source and type.
 */
using zenririx.SPApps.Common.PagingResult;
using zenririx.SPApps.Common.UserClaims;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class WebHookActionDefinitionRepository : GenericRepository<WebHookActionDefinition>
    {
        public WebHookActionDefinitionRepository(NotificationsContext context) : base(context) { }

        public List<WebHookActionDefinition> GetByClientStateKey(string key)
        {
            return dbSet.Where(x => x.StateKey == key).ToList();
        }

        public List<WebHookActionDefinition> GetExpiredInDate(DateTime startDate, DateTime endDate)
        {
            // Both bounds are exclusive, so a date equal to startDate or endDate is not returned.
            // Rows without a StateKey or an ExpirationDate are left out.
            return dbSet.Where(x => x.StateKey != null && x.ExpirationDate != null 
                && x.ExpirationDate > startDate && x.ExpirationDate < endDate).ToList();
        }

        /// <summary>
        /// Return definitions that never expired (still valid after instert, before first Webhook received)
        /// </summary>
        public List<WebHookActionDefinition> GetExpirationDateNull()
        {
            return dbSet.Where(x => x.StateKey != null && x.ExpirationDate == null).ToList();
        }

        public List<WebHookActionDefinition> GetBySourceId(int id)
        {
            return dbSet.Where(x => x.SourceId == id).ToList();
        }

        public List<WebHookActionDefinition> GetBySourceIdAndActionTypes(int id, ActionType[] actionTypes)
        {
            // actionTypes.Contains becomes an IN filter in SQL, and an empty array matches no
            // rows.
            return dbSet.Where(x => x.SourceId == id && actionTypes.Contains(x.ActionType)).ToList();
        }

        public void AddOrUpdate(string lockId, ActionType actionType, int sourceId, DateTime expirationDate)
        {
            var definition = dbSet.FirstOrDefault(x => x.StateKey == lockId && x.SourceId == sourceId && x.ActionType == actionType);
            if (definition == null)
            {
                base.Insert(new WebHookActionDefinition { StateKey = lockId, ActionType = actionType, SourceId = sourceId, ExpirationDate = expirationDate });
            }
            else
            {
                // The existing entity is only modified in the tracked context. This method calls
                // no SaveChanges, so the new date is written when the context is next saved.
                definition.ExpirationDate = expirationDate;
            }
        }
    }
}
