/*
 * Reads connector settings for a tenant from the context's ConnectorSettings set, optionally
 * narrowed by connector name and solution; each method queries the database when called.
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
        {
			
		}

		public List<ConnectorSettings> GetByTenantId(Guid tenantId)
		{
			return dbSet.Where(c => c.TenantId == tenantId).ToList();
		}

		public ConnectorSettings Get(string connectorName, Guid tenantId)
		{
			// Returns null when nothing matches; if several solutions share the connector name and
			// tenant, whichever row the database returns first is taken.
			return dbSet.Where(c => c.ConnectorName == connectorName && c.TenantId == tenantId).FirstOrDefault();
		}

		public ConnectorSettings Get(string connectorName, Guid tenantId, Guid solutionId)
		{
			return dbSet.Where(c => c.ConnectorName == connectorName && c.TenantId == tenantId && c.SolutionId == solutionId).FirstOrDefault();
		}
	}
}
