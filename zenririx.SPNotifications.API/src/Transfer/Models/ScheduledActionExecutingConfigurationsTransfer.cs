/*
 * Transfer model for one executing configuration of a scheduled action. The JSON action
 * configuration travels in the XML attribute "ActionInfo". Each assignment also re-parses the
 * action type name, which is read-only and left out of XML.
 */
namespace zenririx.SPNotifications.API.Transfer.Models
{
    using System.Xml.Serialization;
    using Newtonsoft.Json;
    using zenririx.SPApps.Common.ServerActions.Actions;

    public class ScheduledActionExecutingConfigurationsTransfer : BaseExecutingConfigurationsTransfer
    {
        private string _actionConfigurationInfo = "";

        [XmlAttribute("ActionInfo")]
        public string ActionConfigurationInfo
        {
            get
            {
                return _actionConfigurationInfo;
            }
            set
            {
                _actionConfigurationInfo = value;
                // The raw value is stored before parsing. Invalid JSON therefore keeps the new
                // text but leaves the exception from JsonConvert to the caller, and ActionTypeName
                // keeps its previous value.
                this._actionTypeName = this.ParseActionType(value);
            }
        }

        private string _actionTypeName;

        [XmlIgnore]
        public string ActionTypeName
        {
            get
            {
                return this._actionTypeName;
            }
        }
    }

  
}
