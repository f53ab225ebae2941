/*
 * Extends initialization state with an int id, deleted and to-be-deleted flags, and the entity's
 * CalculationType.
 */
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public interface IInitCalculationInfo : IInitializationStateInfo
    {
        int Id { get; set; }
        bool NeedToDelete { get; set; }
        bool IsDeleted { get; set; }
        CalculationType GetCalculationType();
    }
}
