/*
 * Loads a metadata inheritance configuration by id and reaches its change log through the target
 * change-log column reference.
 */
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;

[ActionTypes(new ActionType[] { ActionType.MetadataInheritanceCalculationForWebhook })]
internal sealed class MetadataInheritanceConfigurationAccessor : ConfigurationAccessorBase<IRetrievableConfiguration>
{
    public override IRetrievableConfiguration GetConfiguration(UnitOfWork unitOfWork, int id)
    {
        return unitOfWork.MetadataInheritanceRepository.GetMetadataById(id);
    }

    public override ChangeLog GetChangeLog(IRetrievableConfiguration configuration)
    {
        // This walks a chain of references, so a missing column reference or column throws
        // NullReferenceException, and a non-MetadataInheritance argument throws
        // InvalidCastException.
        return ((MetadataInheritance)configuration).TargetChangeLogColumnRef.ChangeLogColumn.ChangeLog;
    }
}
