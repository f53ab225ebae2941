/*
 * Soft-deletes a metadata inheritance configuration: it only sets IsDeleted and clears
 * NeedToDelete on the entity, leaving the record in place, and does not use the unit of work.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Calculating;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Repositories;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Metadata
{
    public class SoftDeleteMetadataAction : BaseDeleteMetadataAction
    {
        public SoftDeleteMetadataAction()
        {

        }

        protected override void DeleteConfiguration(UnitOfWork unitOfWork, MetadataInheritance metadataConfig)
        {
            metadataConfig.NeedToDelete = false;
            metadataConfig.IsDeleted = true;
        }
    }
}
