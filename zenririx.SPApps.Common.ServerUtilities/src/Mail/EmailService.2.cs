/*
 * Sends mail by the first route that is configured: explicit SMTP app settings, then the
 * system.net mailSettings section, and otherwise only a telemetry event with no mail sent. Both
 * public SendAsync overloads lead into SendMailMessageAsync. The IdentityMessage overload first
 * builds an HTML MailMessage from a comma-separated recipient list. The app-settings route needs
 * all six keys non-empty and a numeric port, and it replaces the message's sender. IsEmailValid is
 * a separate static check that parses the address with MailAddress.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;

namespace zenririx.SPApps.Common.ServerUtilities.Mail
{
    public class EmailService : IIdentityMessageService
    {
        // Send an email, this is just with SMTP.
        public async Task SendAsync(IdentityMessage message)
        {
            var mail = new MailMessage();
            foreach (var dest in message.Destination.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                mail.To.Add(new MailAddress(dest));
            mail.Subject = message.Subject;
            mail.Body = message.Body;
            // The body is always sent as HTML, whatever the caller wrote.
            mail.IsBodyHtml = true;
            await SendMailMessageAsync(mail);
        }

        public async Task SendAsync(MailMessage message)
        {
            await SendMailMessageAsync(message);
        }

        /// <summary>
        /// The checks run in a fixed order: app settings win over mailSettings, and logging is only
        /// the last resort.
        /// </summary>
        private async Task SendMailMessageAsync(MailMessage message)
        {
            var config = GetSmtpConfigurationFromWebConfig();
            if (config != null)
            {
                // This overwrites any From address the caller set on a MailMessage passed to the
                // second overload.
                message.From = new MailAddress(config.SmtpFromAddress, config.SmtpFromDisplayName);

                var smtpClient = new SmtpClient(config.SmtpServerHost, config.SmtpServerPort);
                try
                {
                    // GetSmtpConfigurationFromWebConfig never sets this flag, so it keeps the
                    // constructor default of true and the connection always uses SSL.
                    smtpClient.EnableSsl = config.SmtpEnableSSL;
                    smtpClient.Credentials = new NetworkCredential(config.SmtpServerUserName, config.SmtpServerPassword);
                    await smtpClient.SendMailAsync(message);
                }
                finally
                {
                    // The client is disposed only after the awaited send has completed or thrown.
                    smtpClient?.Dispose();
                }

                // Returning here keeps the mailSettings route from sending the same message a
                // second time.
                return;
            }

            if (IsSmtpSectionConfigured())
            {
                // The parameterless client takes its host, port, credentials and default sender
                // from the mailSettings section that IsSmtpSectionConfigured just checked.
                var smtpClient = new SmtpClient();
                try
                {
                    await smtpClient.SendMailAsync(message);
                }
                finally
                {
                    smtpClient?.Dispose();
                }
            }
            else
            {
                // No mail leaves the process here; only the subject and the recipient count are
                // recorded.
                LogMailMessage(message);
            }
        }

        /// <summary>
        /// Null or empty input throws ArgumentException from MailAddress, which is treated as
        /// invalid.
        /// </summary>
        public static bool IsEmailValid(string email)
        {
            try
            {
                new MailAddress(email);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// This only checks that the keys are present. A non-numeric port passes here and fails
        /// later in GetSmtpConfigurationFromWebConfig.
        /// </summary>
        private static bool IsSmtpConfigurationExists()
        {
            return !string.IsNullOrEmpty(ConfigurationManager.AppSettings["zenririx.SMTP.Host"]) &&
                !string.IsNullOrEmpty(ConfigurationManager.AppSettings["zenririx.SMTP.Port"]) &&
                !string.IsNullOrEmpty(ConfigurationManager.AppSettings["zenririx.SMTP.UserName"]) &&
                !string.IsNullOrEmpty(ConfigurationManager.AppSettings["zenririx.SMTP.Password"]) &&
                !string.IsNullOrEmpty(ConfigurationManager.AppSettings["zenririx.SMTP.FromAddress"]) &&
                !string.IsNullOrEmpty(ConfigurationManager.AppSettings["zenririx.SMTP.FromDisplayName"]);
        }

        /// <summary>
        /// Decides whether a parameterless SmtpClient would have enough settings to deliver the
        /// mail.
        /// </summary>
        private static bool IsSmtpSectionConfigured()
        {
            SmtpSection smtpSection;
            try
            {
                // A malformed section throws ConfigurationErrorsException, and a section of
                // another type gives null through the "as" cast; both count as not configured.
                smtpSection = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
            }
            catch (ConfigurationErrorsException)
            {
                return false;
            }

            if (smtpSection == null)
            {
                return false;
            }

            switch (smtpSection.DeliveryMethod)
            {
                case SmtpDeliveryMethod.SpecifiedPickupDirectory:
                    // Pickup-directory delivery needs a non-empty directory path.
                    return smtpSection.SpecifiedPickupDirectory != null && !string.IsNullOrEmpty(smtpSection.SpecifiedPickupDirectory.PickupDirectoryLocation);
                case SmtpDeliveryMethod.PickupDirectoryFromIis:
                    // IIS supplies its own pickup directory, so no further settings are needed.
                    return true;
                default:
                    // Network delivery, the default case, needs at least a host.
                    return smtpSection.Network != null && !string.IsNullOrEmpty(smtpSection.Network.Host);
            }
        }

        private static void LogMailMessage(MailMessage message)
        {
            TelemetryLogger.TrackEvent("EmailService.SendAsync", new System.Collections.Generic.Dictionary<string, string>()
            {
                {"Subject", message.Subject },
                {"Recipients", (message.To.Count + message.CC.Count + message.Bcc.Count).ToString() }
            });
        }

        private static SmtpConfiguration GetSmtpConfigurationFromWebConfig()
        {
            if (!IsSmtpConfigurationExists())
            {
                // A null result tells the caller to fall through to the mailSettings route.
                return null;
            }

            if (!int.TryParse(ConfigurationManager.AppSettings["zenririx.SMTP.Port"], out var port))
            {
                // An unparsable port stops the send with an exception instead of falling back to
                // the other routes.
                throw new Exception("Invalid SMTP port was specified");
            }

            return new SmtpConfiguration
            {
                SmtpServerHost = ConfigurationManager.AppSettings["zenririx.SMTP.Host"],
                SmtpServerPort = port,
                SmtpServerUserName = ConfigurationManager.AppSettings["zenririx.SMTP.UserName"],
                SmtpServerPassword = ConfigurationManager.AppSettings["zenririx.SMTP.Password"],
                SmtpFromAddress = ConfigurationManager.AppSettings["zenririx.SMTP.FromAddress"],
                SmtpFromDisplayName = ConfigurationManager.AppSettings["zenririx.SMTP.FromDisplayName"]
            };
        }
    }
}
