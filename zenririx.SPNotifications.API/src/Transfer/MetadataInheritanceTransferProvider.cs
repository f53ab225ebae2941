/*
 * Adapts the generic transfer base to metadata-inheritance configurations. It supplies the
 * repository they are read from and a MetadataConfigurationManager for each entity. It also sets
 * how an incoming model is paired with an existing entry, keyed by target list and target column.
 */
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;


namespace zenririx.SPNotifications.API.Transfer
{
    internal class MetadataInheritanceTransferProvider : TransferProviderBase<MetadataInheritance, MetadataInheritanceTransfer>
    {
        protected override RetrieveConfigurationBaseRepository<MetadataInheritance> GetRepository(UnitOfWork unitOfWork)
        {
            return unitOfWork.MetadataInheritanceRepository;
        }

        protected override IBaseConfigurationManager GetConfigurationManager(MetadataInheritance entity, UnitOfWork unitOfWork)
        {
            return new MetadataConfigurationManager(entity, unitOfWork, Manager);
        }

        /// <summary>
        /// The list URL and the column name must both be equal. For example, the same column name
        /// on another list does not match.
        /// </summary>
        protected override bool IsMathed(MetadataInheritanceTransfer model, MetadataInheritance entity)
        {
            return model.TargetListUrl == entity.TargetListUrl && model.TargetColumnName == entity.TargetColumnName;
        }
    }
}
