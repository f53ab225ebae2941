using System;

namespace zenririx.Common.ServiceData.BA.ScheduledActions
{
    /// <summary>
    /// One action (its JSON) to try on one list item: the body of api/actions/runtestaction.
    /// </summary>
    public class TestActionRequest
    {
        public Guid TenantId { get; set; }
        public string WebUrl { get; set; }
        public Guid ListId { get; set; }
        public int ListItemId { get; set; }
        public string ActionData { get; set; }
    }
}
