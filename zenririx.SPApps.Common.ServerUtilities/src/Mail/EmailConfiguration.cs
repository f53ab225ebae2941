using System;

namespace zenririx.SPApps.Common.ServerUtilities.Mail
{
    /// <summary>
    /// Custom email configuration to use for customer facing templates.
    /// </summary>
    public class EmailConfiguration
    {
        /// <summary>
        /// Every property starts null; nothing here checks that any value is set before a template
        /// uses it.
        /// </summary>
        public EmailConfiguration() { }

        /// <summary>
        /// User Email Address to send confirmation email.
        /// </summary>
        public string Destination { get; set; }
        /// <summary>
        /// Email Title.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Main Email Content.
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// Email Salutation
        /// </summary>
        public string Salutation { get; set; }
        /// <summary>
        /// Banner Image to use.
        /// </summary>
        public string Banner { get; set; }
        /// <summary>
        /// Company Logo.
        /// </summary>
        public string Logo { get; set; }
        /// <summary>
        /// Mailing Address to display.
        /// </summary>
        public string OfficeAddress { get; set; }
        /// <summary>
        /// Text to display on Call to Action Link.
        /// </summary>
        public string ActionButtonText { get; set; }
        /// <summary>
        /// URL to open on Call to action click.
        /// </summary>
        public string ActionButtonUrl { get; set; }
        /// <summary>
        /// Email Theme Color
        /// </summary>
        public string BrandColor { get; set; }
    }
}
