/*
 * Holds the fields shared by executing-configuration transfer models, serialized as XML
 * attributes, and lets subclasses read the action type name out of a JSON action configuration
 * string.
 */
using System;

namespace zenririx.SPNotifications.API.Transfer.Models
{
    using System.Xml.Serialization;
    using Newtonsoft.Json;
    using zenririx.SPApps.Common.ServerActions.Actions;

    public class BaseExecutingConfigurationsTransfer
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string Condition { get; set; }


        [XmlAttribute]
        public int Order { get; set; }

        /// <summary>
        /// The execution sequence in scenario
        /// </summary>
        public Nullable<int> ParentActionId { get; set; }

        /// <summary>
        /// Deserializes the whole JSON into BaseActionData and returns only its Type. Any other
        /// JSON fields are read and then discarded.
        /// </summary>
        protected string ParseActionType(string actionConfigigurationJson)
        {
            return JsonConvert.DeserializeObject<BaseActionData>(actionConfigigurationJson).Type;
        }
    }
}
