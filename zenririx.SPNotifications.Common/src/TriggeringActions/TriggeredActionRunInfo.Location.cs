using System;

namespace zenririx.SPNotifications.Common.TriggeringActions
{
    /// <summary>
    /// The form part 004's RunTriggeredAction builds a run info in: the web and list the action runs on
    /// (its history and error entries name them) and the triggered action's id.
    /// </summary>
    public partial class TriggeredActionRunInfo
    {
        public TriggeredActionRunInfo()
        {
        }

        public TriggeredActionRunInfo(string webUrl, Guid listId, int triggeredActionId)
        {
            WebUrl = webUrl;
            ListId = listId;
            TriggeredActionId = triggeredActionId;
        }

        public string WebUrl { get; set; }

        public Guid ListId { get; set; }
    }
}
