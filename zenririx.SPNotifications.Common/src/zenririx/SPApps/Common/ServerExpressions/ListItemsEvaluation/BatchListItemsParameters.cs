using zenririx.SPNotifications.Common.TriggeringActions;

namespace zenririx.SPApps.Common.ServerExpressions.ListItemsEvaluation
{
    /// <summary>
    /// Represents a set of parameters for a ListItems batch
    /// </summary>
    public class ScheduledActionsBatchListItemsParameters : TriggeringActionsBatchListItemsParameters
    {
    }

    /// <summary>
    /// Represents a set of parameters for a ListItems batch
    /// </summary>
    public class TriggeredActionsBatchListItemsParameters : TriggeringActionsBatchListItemsParameters
    {
        /// <summary>
        /// Gets or sets the versions map.
        /// </summary>
        /// <value>
        /// The changes map.
        /// </value>
        public VersionChangesMap VersionsMap { get; set; }
    }

    /// <summary>
    /// Represents the base set of parameters for a ListItems batch of triggering actions
    /// </summary>
    public abstract class TriggeringActionsBatchListItemsParameters : BatchListItemsParameters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TriggeringActionsBatchListItemsParameters"/> class.
        /// </summary>
        public TriggeringActionsBatchListItemsParameters()
        {
        }
    }
}
