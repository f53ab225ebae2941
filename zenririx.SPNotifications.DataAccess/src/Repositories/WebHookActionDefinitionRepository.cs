/*
 * Queries webhook action definitions by state key, source id and action type, and finds those
 * whose expiration falls inside a date window or is unset. AddOrUpdate inserts a definition for a
 * new key, source and type combination, or moves the expiration of the existing one.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;


namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class WebHookActionDefinitionRepository : GenericRepository<WebHookActionDefinition>
    {
        public WebHookActionDefinitionRepository(NotificationsContext context) : base(context)
        {
        }
        public List<WebHookActionDefinition> GetByClientStateKey(string key)
        {
            return dbSet.Where(x => x.StateKey == key).ToList();
        }
        public List<WebHookActionDefinition> GetExpiredInDate(DateTime startDate, DateTime endDate)
        {
            // Both bounds are exclusive, so a definition expiring exactly at startDate or endDate
            // is not returned. Rows without a state key are skipped.
            return dbSet.Where(x => x.StateKey != null  &&  x.ExpirationDate != null && x.ExpirationDate > startDate && x.ExpirationDate < endDate).ToList();
        }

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
            // The type array becomes a membership filter in the query, so an empty array matches
            // no rows.
            return dbSet.Where(x => x.SourceId == id && actionTypes.Contains(x.ActionType)).ToList();
        }

        public void AddOrUpdate(string lockId, ActionType actionType, int sourceId, DateTime expirationDate)
        {
            // The match needs all three of state key, source id and action type. When a row is
            // found, only its expiration changes on the tracked entity.
            var item = dbSet.FirstOrDefault(x => x.StateKey == lockId && x.SourceId == sourceId && x.ActionType == actionType);
            if (item == null)
            {
                Insert(new WebHookActionDefinition() { StateKey = lockId, ActionType = actionType, SourceId = sourceId, ExpirationDate = expirationDate });
            }
            else
            {
                item.ExpirationDate = expirationDate;
            }
        }
    }
}
