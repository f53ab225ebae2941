// Stands in for Microsoft.AspNet.Identity (package Microsoft.AspNet.Identity.Core, not served here): the
// service that delivers an IdentityMessage, implemented by 012's EmailService.
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public interface IIdentityMessageService
    {
        Task SendAsync(IdentityMessage message);
    }
}
