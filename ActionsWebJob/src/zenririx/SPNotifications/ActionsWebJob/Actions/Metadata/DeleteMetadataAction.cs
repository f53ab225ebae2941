/*
 * Concrete delete action whose cleanup step removes the metadata-inheritance entity through its
 * repository; the base class saves the unit of work afterwards.
 */
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Factories;

namespace zenririx.SPNotifications.ActionsWebJob.Actions.Metadata
{
    public class DeleteMetadataAction : BaseDeleteMetadataAction
    {
        protected override void DeleteConfiguration(UnitOfWork unitOfWork, MetadataInheritance metadataConfig)
        {
            unitOfWork.MetadataInheritanceRepository.Delete(metadataConfig);
        }
    }
}
