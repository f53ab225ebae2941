// Stands in for Microsoft.AspNet.Identity (package Microsoft.AspNet.Identity.Core, not served here): the
// message an identity service hands to its message service (012's EmailService): recipients, subject, body.
namespace Microsoft.AspNet.Identity
{
    public class IdentityMessage
    {
        public virtual string Destination { get; set; }

        public virtual string Subject { get; set; }

        public virtual string Body { get; set; }
    }
}
