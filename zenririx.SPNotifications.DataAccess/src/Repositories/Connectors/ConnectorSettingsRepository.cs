/*
 * Reads connector settings rows for a tenant, either all of them or the first row matching a
 * connector name, optionally narrowed to one solution.
 */
using zenririx.SPNotifications.DataAccess.Entities.Connectors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.Connectors
{
    public class ConnectorSettingsRepository : GenericRepository<ConnectorSettings>
    {
        public ConnectorSettingsRepository(NotificationsContext context) : base(context)
        { }

        public List<ConnectorSettings> GetByTenantId(Guid tenantId)
        {
            return dbSet.Where(c => c.TenantId == tenantId).ToList();
        }

        public ConnectorSettings Get(string connectorName, Guid tenantId)
        {
            // Returns null when nothing matches. With no ordering, the query does not fix which
            // row is returned if several match.
            return dbSet.Where(c => c.ConnectorName == connectorName && c.TenantId == tenantId)
                        .FirstOrDefault();
        }

        public ConnectorSettings Get(string connectorName, Guid tenantId, Guid solutionId)
        {
            return dbSet.Where(c => c.ConnectorName == connectorName && c.TenantId == tenantId && c.SolutionId == solutionId)
                        .FirstOrDefault();
        }
    }
}
