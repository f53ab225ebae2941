using System.ComponentModel.DataAnnotations.Schema;
using zenririx.SPApps.Common.ServerActions;

namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.ScheduledActions
{
    public partial class ScheduledActionExecutingConfigurations
    {
        /// <summary>
        /// The step as the action tree builder reads it (ActionTypesProvider.BuildActionsTree), as the API's
        /// loop verification builds it from a step: id, settings, parent and order. Not stored, not serialized.
        /// </summary>
        [NotMapped]
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ActionInfo ActionInfo => new ActionInfo(Id, ActionConfigurationInfo, ParentActionId, Order);
    }
}
