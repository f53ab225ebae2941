// Stand-in for the Microsoft.Graph 4.x model classes 002's SendMailV2Action and MailMessageBuilder use to hold a
// mail (Message, ItemBody, BodyType, Recipient, EmailAddress, Attachment, FileAttachment), with the members they
// read and write. No Graph service is called by the project, so there is no client here.
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class Message
    {
        public string Subject { get; set; }
        public ItemBody Body { get; set; }
        public Recipient From { get; set; }
        public IEnumerable<Recipient> ToRecipients { get; set; }
        public IEnumerable<Recipient> CcRecipients { get; set; }
        public IEnumerable<Recipient> BccRecipients { get; set; }
        public IEnumerable<Recipient> ReplyTo { get; set; }
    }

    public enum BodyType
    {
        Text = 0,
        Html = 1
    }

    public class ItemBody
    {
        public BodyType? ContentType { get; set; }
        public string Content { get; set; }
    }

    public class Recipient
    {
        public EmailAddress EmailAddress { get; set; }
    }

    public class EmailAddress
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class Attachment
    {
        public string Name { get; set; }
    }

    public class FileAttachment : Attachment
    {
        public byte[] ContentBytes { get; set; }
    }
}
