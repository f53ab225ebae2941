/*
 * Fits calculated expressions into TransferProviderBase. It names their repository and creates an
 * ExpressionsConfigurationManager per entity, and it identifies an existing expression by target
 * list URL plus target column name.
 */
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.Common;
using zenririx.SPNotifications.Common.Providers;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.DataAccess.Repositories;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;
using zenririx.SPApps.Common.ServerUtilities.Utilities;
using zenririx.SPNotifications.API.Configuration;

namespace zenririx.SPNotifications.API.Transfer
{
   class CalculatedExpressionsTransferProvider : TransferProviderBase<CalculatedExpression, CalculatedExpressionsTransfer>
   {

      protected override RetrieveConfigurationBaseRepository<CalculatedExpression> GetRepository( UnitOfWork unitOfWork )
      {
         return unitOfWork.CalculatedExpressionRepository;
      }

      protected override IBaseConfigurationManager GetConfigurationManager( CalculatedExpression entity, UnitOfWork unitOfWork )
      {
         // A new manager is built for every entity, sharing the unit of work and the base class's
         // Manager.
         return new ExpressionsConfigurationManager( entity, unitOfWork, Manager );
      }


      /// <summary>
      /// Two expressions on the same column of the same list are treated as the same configuration;
      /// a change of either value makes them distinct.
      /// </summary>
      protected override bool IsMathed( CalculatedExpressionsTransfer model, CalculatedExpression entity )
      {
         return model.TargetListUrl == entity.TargetListUrl &&
          model.TargetColumnName == entity.TargetColumnName;
      }
   }
}
