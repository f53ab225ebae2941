/*
 * Reads metadata-inheritance data through the MetadataInheritanceAction set, keyed by action id.
 * One method loads a single inheritance record with its source and target change-log column
 * chains. The other maps many action ids to their run-state flags. Both use the base repository's
 * dbSet and the shared NotificationsContext.
 */
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace zenririx.SPNotifications.DataAccess.Repositories.Metadata
{
    public class MetadataActionsRepository : GenericRepository<MetadataInheritanceAction>
    {
        public MetadataActionsRepository(NotificationsContext context) : base(context)
        {
        }

        public MetadataInheritance GetMetadataByActionId(int actionId)
        {
            // Both Include paths load the source and target ChangeLog chains eagerly. When no row
            // matches, FirstOrDefault yields null and the ?. operator returns null.
            return
                dbSet.Where(x => x.ActionId == actionId)
                    .Include(x => x.MetadataInheritance.SourceChangeLogColumnRef.ChangeLogColumn.ChangeLog)
                    .Include(x => x.MetadataInheritance.TargetChangeLogColumnRef.ChangeLogColumn.ChangeLog)
                    .FirstOrDefault()?.MetadataInheritance;
        }

        public Dictionary<int, ConfigurationRunState> GetConfigurationRunStates(IEnumerable<int> actionIds)
        {
            // The input is enumerated once into a list, and the query's Contains filter uses that
            // list.
            var ids = actionIds.ToList();
            var result = dbSet.Join(context.MetadataInheritances, metadataAction => metadataAction.MetadataInheritanceId, metadata => metadata.Id, (metadataAction, metadata) => new { metadataAction, metadata })
                .Where(h => ids.Contains(h.metadataAction.ActionId))
                .Select(r => new { r.metadataAction.ActionId, r.metadata.Info, r.metadata.Disabled, r.metadata.NeedToDelete, r.metadata.IsDeleted }).ToList();

            var res = new Dictionary<int, ConfigurationRunState>();
            foreach (var item in result)
            {
                // Assigning through the indexer means a repeated ActionId keeps its last row
                // instead of throwing. Requested ids with no joined inheritance are left out of
                // the dictionary.
                res[item.ActionId] = new ConfigurationRunState { Info = item.Info, Disabled = item.Disabled, NeedToDelete = item.NeedToDelete, IsDeleted = item.IsDeleted };
            }
            return res;
        }
    }
}
