/*
 * Wraps a metadata inheritance entity as a recalculate action configuration. The entity is set
 * once in the constructor and is handed out unchanged by GetConfiguration.
 */
using zenririx.SPNotifications.ActionsWebJob.Actions.Calculating;
using zenririx.SPNotifications.DataAccess.Entities;
using zenririx.SPNotifications.DataAccess.Entities.MetadataInheritance;

internal sealed class MetadataInheritanceConfiguration :RecalculateActionConfiguration
{
    MetadataInheritance metadataInheritance;

    internal MetadataInheritanceConfiguration(MetadataInheritance metadataInheritance)
    {
        this.SetMetadataInheritance(metadataInheritance);
    }

    public MetadataInheritance GetMetadataInheritance()
    {
        return metadataInheritance;
    }

    private void SetMetadataInheritance(MetadataInheritance value)
    {
        metadataInheritance = value;
    }


    /// <summary>
    /// This returns the entity itself, so MetadataInheritance has to implement
    /// IRetrievableConfiguration for this to compile.
    /// </summary>
    public override IRetrievableConfiguration GetConfiguration()
    {
        return GetMetadataInheritance();
    }
}
