/*
 * Base transfer model for triggering actions. It adds a title, a description and a target list URL
 * as XML attributes. Through ITargetableConfiguration, the provider groups queue messages by
 * TargetListUrl.
 */
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.API.Transfer.Models
{
    using System.Xml.Serialization;

    public class BaseTriggeringActionTransferModel : BaseTransferModel, ITargetableConfiguration
    {
        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string TargetListUrl { get; set; }
    }
}
