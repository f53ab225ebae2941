/*
 * Common base for transfer models, carrying solution, tenant and web URL as XML attributes, plus
 * an Ignore flag.
 */
using System;
using System.Xml.Serialization;

namespace zenririx.SPNotifications.API.Transfer.Models
{
    public abstract class BaseTransferModel
    {
        [XmlAttribute]
        public Guid SolutionId { get; set; }

        [XmlAttribute]
        public Guid TenantId { get; set; }

		[XmlAttribute]
        public string WebUrl { get; set; }

		[XmlAttribute]
        public string Ignore { get; set; }

		/// <summary>
		/// Only the text "TRUE", in any letter case, marks the model as ignored; null and any other
		/// value do not.
		/// </summary>
		public bool ShouldBeIgnored() => string.Equals(Ignore, "TRUE", StringComparison.OrdinalIgnoreCase);
    }
}
