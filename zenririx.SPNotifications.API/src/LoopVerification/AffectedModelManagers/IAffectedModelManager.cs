/*
 * Contract for getting the AffectedModel that a retrievable configuration produces.
 */
using zenririx.Common.ServiceData.BA;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.API.LoopVerification.AffectedModelManagers
{
    interface IAffectedModelManager
    {
        AffectedModel GetAffectedModel(IRetrievableConfiguration configuration);
    }
}
