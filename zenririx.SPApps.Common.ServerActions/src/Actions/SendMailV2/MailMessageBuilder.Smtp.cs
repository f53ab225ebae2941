using Microsoft.Graph;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;

namespace zenririx.SPApps.Common.ServerActions.Actions.SendMailV2
{
    // Written from its callers (SendMailV2Action's SMTP path): the Graph message as an SMTP message, with
    // its recipients, reply-to, subject, body (HTML unless the body type is text) and file attachments.
    public partial class MailMessageBuilder
    {
        public static MailMessage ToSmtpMessage(Message message, List<SPFileAttachment> attachments)
        {
            var mail = new MailMessage
            {
                Subject = message.Subject,
                Body = message.Body?.Content,
                IsBodyHtml = message.Body?.ContentType != BodyType.Text
            };
            if (message.From?.EmailAddress?.Address != null)
                mail.From = ToMailAddress(message.From);
            AddAll(mail.To, message.ToRecipients);
            AddAll(mail.CC, message.CcRecipients);
            AddAll(mail.Bcc, message.BccRecipients);
            AddAll(mail.ReplyToList, message.ReplyTo);
            foreach (var attachment in attachments ?? new List<SPFileAttachment>())
            {
                mail.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(attachment.Attachment.ContentBytes), attachment.FileName));
            }
            return mail;
        }

        private static void AddAll(MailAddressCollection target, IEnumerable<Recipient> recipients)
        {
            foreach (var recipient in (recipients ?? Enumerable.Empty<Recipient>()).Where(r => !string.IsNullOrEmpty(r?.EmailAddress?.Address)))
                target.Add(ToMailAddress(recipient));
        }

        private static MailAddress ToMailAddress(Recipient recipient)
        {
            return new MailAddress(recipient.EmailAddress.Address, recipient.EmailAddress.Name);
        }
    }

    // Written from its caller (SendMailV2Action.BuildOutputs): the attachment's file name.
    public partial class SPFileAttachment
    {
        public string FileName => Attachment?.Name;
    }
}
