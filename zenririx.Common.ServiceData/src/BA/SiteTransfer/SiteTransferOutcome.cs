/*
 * Records what happened to one configuration during a site transfer: its family and correlation
 * key, one of five actions, and a free-text message. Create fills all four properties in one call.
 */
using System;

namespace zenririx.Common.ServiceData.BA.SiteTransfer
{
    /// <summary>
    /// SiteTransferReport counts outcomes by these values.
    /// </summary>
    public enum SiteTransferAction
    {
        Added,
        Updated,
        Skipped,
        Deleted,
        Failed
    }

    public class SiteTransferOutcome
    {
        public string Family { get; set; }

        public string CorrelationKey { get; set; }
        public SiteTransferAction Action { get; set; }
        public string Message { get; set; }

        public static SiteTransferOutcome Create(string family, string correlationKey, SiteTransferAction action, string message)
        {
            return new SiteTransferOutcome
            {
                Family = family,
                CorrelationKey = correlationKey,
                Action = action,
                Message = message
            };
        }
    }
}
