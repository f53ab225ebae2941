/*
 * Minimal initialization state: a free-text Info string and a Disabled flag.
 */
namespace zenririx.SPNotifications.DataAccess.Entities
{
    public interface IInitializationStateInfo
    {
        string Info { get; set; }
        bool Disabled { get; set; }
    }
}
