using zenririx.Common.ServiceData.BA;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPNotifications.API.LoopVerification;
using zenririx.SPApps.Common.ServerUtilities.Extensions;

namespace zenririx.SPNotifications.API.Configuration
{
    /// <summary>
    /// IConfigurationManager's members as the controllers call them (Aggregations, CalculatedExpression,
    /// MetadataInheritance): Create stores the model's entity (Add: delete message of the replaced
    /// configuration, then its init message); loops are checked as TriggeredActionsConfigurationManager
    /// does, on the unsaved entity against every other configuration of the same web and tenant.
    /// </summary>
    internal abstract partial class GenericConfigurationManager<TEntity, TModel>
    {
        public void Create(CalculationConfigurationModel configuration, IConfigurationManager managerToDelete)
        {
            Add(CreateFromModel((TModel)configuration), managerToDelete);
        }

        public LoopVerificationModel VerifyLoopsForCalculation(CalculationConfigurationModel model)
        {
            model.ArgumentNotNull("Wrong Configuration");
            TEntity calculation = CreateFromModel((TModel)model);
            using (var affectedModelsProvider = new AffectedModelsProvider(calculation, calculation.Type))
            {
                AffectedModel affectedModel = affectedModelsProvider.GetCurrentAffectedModel();
                var modelsExeptCurrent = affectedModelsProvider.GetAffectedModelsExeptCurrent(model.Id);
                return new LoopVerificationManager(affectedModel, modelsExeptCurrent).Verify();
            }
        }
    }
}
