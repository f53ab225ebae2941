using System;

namespace zenririx.SPApps.Common.ServerUtilities.Exceptions
{
    /// <summary>
    /// Which version of an item a versioning error concerns (part 004's RunTriggeredAction reports it).
    /// </summary>
    public enum VersionType
    {
        Last
    }

    /// <summary>
    /// What part 004's RunTriggeredAction reads of a versioning error: the error it wraps and the list it
    /// happened on (null when the thrower did not say).
    /// </summary>
    public partial class ListItemVersioningException
    {
        /// <summary>
        /// The error that caused this one (the inner exception).
        /// </summary>
        public Exception OriginalException => InnerException;

        public Guid? ListId { get; set; }

        public string WebUrl { get; set; }

        public VersionType VersionType { get; set; }
    }
}
