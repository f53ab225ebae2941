/*
 * Row in a tree of executing configurations, tied to its TriggeredAction by a required key and
 * optionally to a parent row through ParentActionId. The owner and parent navigations are ignored
 * by XML and JSON serializers, so serializing a row does not loop back through them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace zenririx.SPNotifications.DataAccess.Entities.TriggeringActions.TriggeredActions
{
    public class TriggeredActionExecutingConfigurations : TriggeringActionExecutingConfigurationsBase
    {
        [Required]
        public int TriggeredActionId { get; set; }
        [XmlIgnore]
        [JsonIgnore]
        [ForeignKey("TriggeredActionId")]
        public virtual TriggeredAction TriggeredAction { get; set; }

        public int? ParentActionId { get; set; }
        [XmlIgnore]
        [JsonIgnore]
        [ForeignKey("ParentActionId")]
        public virtual TriggeredActionExecutingConfigurations ParentAction { get; set; }
        public virtual List<TriggeredActionExecutingConfigurations> ParentActions { get; set; }        
    }
}
