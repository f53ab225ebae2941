using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using System.Data.Entity;
using System.Linq;
namespace zenririx.SPNotifications.DataAccess.Repositories.Metadata
{
    /// <summary>
    /// Represents repository for working with metadata actions
    /// </summary>
    public class MetadataActionsRepository : GenericRepository<MetadataInheritanceAction> 
    {
        /// <summary>
        /// Constuctor
        /// </summary>
        /// <param name="context"></param>
        public MetadataActionsRepository(NotificationsContext context) : base(context)
        {
        }

        /// <summary>
        /// Returns metadata by action id
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public MetadataInheritance GetMetadataByActionId(int actionId) 
            => dbSet
                .Where(x => x.ActionId == actionId)
                .Include(x => x.MetadataInheritance.SourceChangeLogColumnRef.ChangeLogColumn.ChangeLog)
                .Include(x => x.MetadataInheritance.TargetChangeLogColumnRef.ChangeLogColumn.ChangeLog)
                .FirstOrDefault()?.MetadataInheritance;
    }
}
