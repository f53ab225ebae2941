/*
 * Defines an exception for failed list item updates with the usual set of constructors; the
 * inner-exception-only form passes an empty message, so Message is empty rather than the default
 * text.
 */
using System;

namespace zenririx.SPApps.Common.ServerUtilities.Exceptions
{
    /// <summary>
    /// This class is the exception that is thrown when the list item updates fail due to the need to update fields
    /// on the list and Event Receivers are currently disabled.
    /// </summary>
    public partial class ListItemVersioningException : Exception
    {
        public ListItemVersioningException()
        { }

        public ListItemVersioningException(string message)
            : base(message)
        { }

        public ListItemVersioningException(string message, Exception innerException)
            : base(message, innerException)
        { }

        public ListItemVersioningException(Exception innerException)
            : base(string.Empty, innerException)
        { }
    }
}
