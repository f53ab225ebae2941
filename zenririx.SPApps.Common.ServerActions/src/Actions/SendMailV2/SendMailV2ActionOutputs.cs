/*
 * Holds the values of a send-mail result: sender, recipients, subject, body and attachments, plus
 * a flag saying whether the message was sent.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.SendMailV2
{
    public class SendMailV2ActionOutputs
    {
        public string From { get; set; }
        public string ReplyTo { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string Body { get; set; }
        public string[] Attachments { get; set; }
        public bool IsSent { get; set; }
    }
}
