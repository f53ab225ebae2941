/*
 * Builds and sends HTML notification mails to a partner. SendPartnerEmail builds the MailMessage
 * with BuildMessage, hands it to EmailService and disposes it once the send completes.
 * BuildMessage can also be called alone to get the message without sending it. The body is a
 * single div holding an optional banner, an optional logo, the coloured title, an optional
 * salutation, the raw content, an optional action button and an optional office address.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using zenririx.SPApps.Common.ServerUtilities.Mail;

namespace zenririx.SPApps.Common.ServerUtilities.Http
{
    /// <summary>
    /// Notification mails to the partner (solution owner): an HTML mail built from an
    /// EmailConfiguration and sent through EmailService (SMTP from appSettings, else the
    /// system.net mailSettings, else only tracked).
    /// </summary>
    public static class EmailNotificationHelper
    {
        public static async Task SendPartnerEmail(EmailConfiguration configuration)
        {
            // The message is disposed only after the awaited send finishes, including when the
            // send throws.
            using (MailMessage message = BuildMessage(configuration))
            {
                await new EmailService().SendAsync(message);
            }
        }

        /// <summary>
        /// Destination may list several addresses separated by "," or ";". Content is HTML and goes
        /// in as it is; the other texts are encoded.
        /// </summary>
        public static MailMessage BuildMessage(EmailConfiguration configuration)
        {
            var message = new MailMessage { Subject = configuration.Title, IsBodyHtml = true };
            // "a; b," gives the entries a and b: empty entries are removed and each address is
            // trimmed. A null Destination adds no recipients, and a malformed address makes
            // MailAddress throw.
            foreach (string to in (configuration.Destination ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                message.To.Add(new MailAddress(to.Trim()));
            }

            // An empty BrandColor falls back to the default colour, which is used for both the
            // title and the button background.
            string color = string.IsNullOrEmpty(configuration.BrandColor) ? "#0078d4" : configuration.BrandColor;
            var body = new StringBuilder("<div style=\"font-family:Segoe UI,Arial,sans-serif\">");
            if (!string.IsNullOrEmpty(configuration.Banner))
            {
                body.AppendFormat("<img src=\"{0}\" alt=\"\" style=\"max-width:100%\"/>", WebUtility.HtmlEncode(configuration.Banner));
            }
            if (!string.IsNullOrEmpty(configuration.Logo))
            {
                body.AppendFormat("<p><img src=\"{0}\" alt=\"\"/></p>", WebUtility.HtmlEncode(configuration.Logo));
            }
            body.AppendFormat("<h2 style=\"color:{0}\">{1}</h2>", WebUtility.HtmlEncode(color), WebUtility.HtmlEncode(configuration.Title));
            if (!string.IsNullOrEmpty(configuration.Salutation))
            {
                body.AppendFormat("<p>{0}</p>", WebUtility.HtmlEncode(configuration.Salutation));
            }
            // Appended without encoding, so markup in Content is kept; a null Content adds
            // nothing.
            body.Append(configuration.Content);
            if (!string.IsNullOrEmpty(configuration.ActionButtonUrl))
            {
                body.AppendFormat("<p><a href=\"{0}\" style=\"background:{1};color:#ffffff;padding:8px 16px;text-decoration:none\">{2}</a></p>",
                    WebUtility.HtmlEncode(configuration.ActionButtonUrl), WebUtility.HtmlEncode(color),
                    WebUtility.HtmlEncode(configuration.ActionButtonText ?? configuration.ActionButtonUrl));
            }
            if (!string.IsNullOrEmpty(configuration.OfficeAddress))
            {
                body.AppendFormat("<p style=\"font-size:small;color:#666666\">{0}</p>", WebUtility.HtmlEncode(configuration.OfficeAddress));
            }
            message.Body = body.Append("</div>").ToString();
            return message;
        }
    }
}
