/*
 * Holds the SMTP host, port, credentials and sender identity that EmailService fills from app
 * settings.
 */
namespace zenririx.SPApps.Common.ServerUtilities.Mail
{
    public class SmtpConfiguration
    {
        public SmtpConfiguration()
        {
            // SSL is on unless a caller turns it off.
            this.SmtpEnableSSL = true;
        }

        public string SmtpServerHost { get; set; }
        public int SmtpServerPort { get; set; }
        public string SmtpServerUserName { get; set; }
        public string SmtpServerPassword { get; set; }
        public string SmtpFromAddress { get; set; }
        public string SmtpFromDisplayName { get; set; }
        public bool SmtpEnableSSL { get; set; }
    }
}
