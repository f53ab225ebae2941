/*
 * Connects metadata inheritance configurations to TransferProviderBase. It supplies their
 * repository and a MetadataConfigurationManager per entity, and it pairs a transfer model with an
 * existing entity when list URL and column name agree.
 */
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;
using zenririx.SPNotifications.DataAccess.Repositories;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.API.Configuration;

namespace zenririx.SPNotifications.API.Transfer
{
   class MetadataInheritanceTransferProvider : TransferProviderBase<MetadataInheritance, MetadataInheritanceTransfer>
   {
      protected override RetrieveConfigurationBaseRepository<MetadataInheritance> GetRepository( UnitOfWork unitOfWork )
      {
         return unitOfWork.MetadataInheritanceRepository;
      }

      protected override IBaseConfigurationManager GetConfigurationManager( MetadataInheritance entity, UnitOfWork unitOfWork )
      {
         // Each entity gets its own manager, built from the unit of work and the base class's
         // Manager.
         return new MetadataConfigurationManager( entity, unitOfWork, Manager );
      }
      /// <summary>
      /// Both the target list URL and the target column name must be equal for a match.
      /// </summary>
      protected override bool IsMathed( MetadataInheritanceTransfer model, MetadataInheritance entity )
      {
         return model.TargetListUrl == entity.TargetListUrl &&
         model.TargetColumnName == entity.TargetColumnName;
      }
   }
}
