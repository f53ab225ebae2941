/*
 * Extends the base configuration-manager contract for calculation configurations with an existence
 * check, reading the configuration as a calculation model, and creation that also receives a
 * second manager. It also adds a check of a calculation model for loops, which returns a
 * LoopVerificationModel.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.SAWebJob.QueueMessages;
using zenririx.SPNotifications.Common;
using zenririx.Common.Queue.QueueMessage;
using zenririx.Common.ServiceData.BA;

namespace zenririx.SPNotifications.API.Configuration
{
    interface IConfigurationManager : IBaseConfigurationManager
    {
        bool HasConfiguration();

        zenririx.Common.ServiceData.Calculations.CalculationConfigurationModel GetModel();

        void Create(zenririx.Common.ServiceData.Calculations.CalculationConfigurationModel configuration, IConfigurationManager managerToDelete);
        LoopVerificationModel VerifyLoopsForCalculation(zenririx.Common.ServiceData.Calculations.CalculationConfigurationModel model);
    }
}
