/*
 * Transfer model for one executing configuration of a triggered action. It has the same parsing as
 * the scheduled variant, but ActionConfigurationInfo has no XmlAttribute, so XmlSerializer writes
 * it as a child element named after the property.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;
using zenririx.SPApps.Common.ServerActions.Actions;

namespace zenririx.SPNotifications.API.Transfer.Models
{
    public class TriggeredActionExecutingConfigurationsTransfer : BaseExecutingConfigurationsTransfer
    {
        private string _actionConfigurationInfo = "";
       
        public string ActionConfigurationInfo
        {
            get
            {
                return _actionConfigurationInfo;
            }
            set
            {
                _actionConfigurationInfo = value;
                // ActionTypeName stays null until this setter runs, even though the stored text
                // starts as an empty string.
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
