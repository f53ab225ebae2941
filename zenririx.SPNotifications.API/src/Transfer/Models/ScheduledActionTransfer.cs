/*
 * Serializable description of one scheduled action. It holds a cron expression with its readable
 * text, a start time, a time zone id and a filter, plus the list of actions it runs, written as
 * ExecutedActions/ExecutedAction XML elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace zenririx.SPNotifications.API.Transfer.Models
{
    public class ScheduledActionTransfer : BaseTriggeringActionTransferModel 
	{
		[XmlAttribute]
		public string CronExpression { get; set; }

		[XmlAttribute]
		public string CronHumanText { get; set; }

		[XmlAttribute]
		public DateTime StartDateTime { get; set; }

		[XmlAttribute]
		public string TimeZoneId { get; set; }

		[XmlAttribute]
		public string Filter { get; set; }

		private List<ScheduledActionExecutingConfigurationsTransfer> _executingConfigurations { get; set; }

		[XmlArray("ExecutedActions")]
		[XmlArrayItem("ExecutedAction", typeof(ScheduledActionExecutingConfigurationsTransfer))]
		public virtual List<ScheduledActionExecutingConfigurationsTransfer> ExecutingConfigurations
		{
			get
			{
				// The list is created on first read, so callers and the XML deserializer can add
				// items without checking for null.
				if (_executingConfigurations == null)
				{
					_executingConfigurations = new List<ScheduledActionExecutingConfigurationsTransfer>();
				}
				return _executingConfigurations;
			}
			set
			{
				_executingConfigurations = value;
			}
		}

	}
}
