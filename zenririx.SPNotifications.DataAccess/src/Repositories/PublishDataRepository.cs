/*
 * Finds, creates and updates publish data records keyed by publish id. Changes are only tracked
 * and are left for the caller to save.
 */
using zenririx.Common.ServiceData.SolutionManagement.Enums;
using zenririx.SPNotifications.DataAccess.Entities;
using System;
using System.Linq;


namespace zenririx.SPNotifications.DataAccess.Repositories
{
    public class PublishDataRepository : GenericRepository<PublishData> {
        public PublishDataRepository(NotificationsContext context)
            : base(context) {

        }

        public PublishData EnureCreatePublishData(Guid publishId)
        {
            var d = dbSet.FirstOrDefault(pd => pd.PublishId == publishId);

            // A missing record is created and queued for insert; it is written on the next
            // SaveChanges.
            if(d == null) {
                d = new PublishData() { PublishId = publishId };
                Insert(d);
            }

            return d;            
        }

        public PublishData SetContextProviderType(Guid publishId, ContextProviderType providerType) {
            var publishData = GetByPublishId(publishId);

            if(publishData != null) {
                // The provider type is stored as its integer value. A missing record leaves
                // nothing changed, and null is returned.
                publishData.ContextProviderType = (int)providerType;
            }

            return publishData;
        }

        public PublishData GetByPublishId(Guid publishId)
        {
            return dbSet.FirstOrDefault(p => p.PublishId == publishId);
        }
    }
}
