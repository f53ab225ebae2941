/*
 * Transfer model for a triggered action. It carries the target list id, the trigger type and the
 * list of executing configurations, serialized as an XML array whose items also use the element
 * name "ExecutingConfigurations".
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;

namespace zenririx.SPNotifications.API.Transfer.Models
{
    public partial class TriggeredActionTransfer : BaseTriggeringActionTransferModel
    {
        [XmlAttribute]
        public Guid TargetListId { get; set; }

        [XmlAttribute]
        public TriggerType Trigger { get; set; }


        /// <summary>
        /// This is a private auto-property, so the reflection copy in TransferProviderBase, which
        /// reads public properties only, never sees it and goes through ExecutingConfigurations
        /// instead.
        /// </summary>
        private List<TriggeredActionExecutingConfigurationsTransfer> _executingConfigurations { get; set; }

        [XmlArray("ExecutingConfigurations")]
        [XmlArrayItem("ExecutingConfigurations", typeof(TriggeredActionExecutingConfigurationsTransfer))]
        public virtual List<TriggeredActionExecutingConfigurationsTransfer> ExecutingConfigurations
        {
            get
            {
                // The list is created on first read, so the getter never returns null. A null
                // assigned through the setter is replaced by an empty list on the next read.
                if (this._executingConfigurations == null) this._executingConfigurations = new List<TriggeredActionExecutingConfigurationsTransfer>();
                return this._executingConfigurations;
            }
            set { this._executingConfigurations = value; }
        }

    }
}
