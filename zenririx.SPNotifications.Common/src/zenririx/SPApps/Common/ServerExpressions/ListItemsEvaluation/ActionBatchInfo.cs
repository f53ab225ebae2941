/*
 * Parameter types for batched list-item evaluation of actions. They share the abstract
 * TriggeringActionsBatchListItemsParameters base, which itself adds nothing to
 * BatchListItemsParameters. The scheduled variant adds nothing further, while the triggered
 * variant carries a version changes map.
 */
namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation
{
    using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.RelatedEntities.SPList;
    using zenririx.SPNotifications.Common;
    using zenririx.SPNotifications.Common.TriggeringActions;

    /// <summary>
    /// The scheduled actions batch info.
    /// </summary>
    public class ScheduledActionsBatchListItemsParameters : TriggeringActionsBatchListItemsParameters
    {
        public ScheduledActionsBatchListItemsParameters()
        {
        }
    }

    public class TriggeredActionsBatchListItemsParameters : TriggeringActionsBatchListItemsParameters
    {
        public TriggeredActionsBatchListItemsParameters()
        {
        }

        /// <summary>
        /// Only the triggered variant has this map. Scheduled batches carry no version information.
        /// </summary>
        public VersionChangesMap VersionsMap { get; set; }
    }

    /// <summary>
    /// The items based actions batch info.
    /// </summary>
    public abstract class TriggeringActionsBatchListItemsParameters : BatchListItemsParameters
    {
        public TriggeringActionsBatchListItemsParameters()
        {
        }
    }
}
