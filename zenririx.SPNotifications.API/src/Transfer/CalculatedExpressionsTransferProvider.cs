/*
 * Adapts the generic transfer base to calculated-expression configurations. It supplies the
 * repository to read them from and an ExpressionsConfigurationManager for each entity. It also
 * sets the rule that decides whether an incoming model and a stored expression describe the same
 * target.
 */
using zenririx.SPNotifications.API.Configuration;
using zenririx.SPNotifications.API.Transfer.Models;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities.CalculatedExpression;
using zenririx.SPNotifications.DataAccess.Repositories.Configurations;

namespace zenririx.SPNotifications.API.Transfer
{
    internal class CalculatedExpressionsTransferProvider : TransferProviderBase<CalculatedExpression, CalculatedExpressionsTransfer>
    {
        protected override RetrieveConfigurationBaseRepository<CalculatedExpression> GetRepository(UnitOfWork unitOfWork)
        {
            return unitOfWork.CalculatedExpressionRepository;
        }

        protected override IBaseConfigurationManager GetConfigurationManager(CalculatedExpression entity, UnitOfWork unitOfWork)
        {
            return new ExpressionsConfigurationManager(entity, unitOfWork, Manager);
        }

        /// <summary>
        /// A match needs equal target list URL and equal target column name. For example, two
        /// expressions on one list but on different columns are not matched.
        /// </summary>
        protected override bool IsMathed(CalculatedExpressionsTransfer model, CalculatedExpression entity)
        {
            return model.TargetListUrl == entity.TargetListUrl && model.TargetColumnName == entity.TargetColumnName;
        }
    }
}
