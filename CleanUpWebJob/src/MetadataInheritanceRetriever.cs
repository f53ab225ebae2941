/*
 * Loads a MetadataInheritance configuration by id for action type code 420, and finds its change
 * log by following the source change-log column reference.
 */
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;

[ActionTypes(new ActionType[] { (ActionType)420 })]
internal sealed class MetadataInheritanceRetriever : ConfigurationAccessorBase<IRetrievableConfiguration>
{
    public override IRetrievableConfiguration GetConfiguration(UnitOfWork unitOfWork, int id)
    {
        return unitOfWork.MetadataInheritanceRepository.GetMetadataById(id);
    }

    // The cast throws for any configuration that is not a MetadataInheritance.
    public override ChangeLog GetChangeLog(IRetrievableConfiguration configuration)
    {
        return ((MetadataInheritance)configuration).SourceChangeLogColumnRef.ChangeLogColumn.ChangeLog;
    }
}
