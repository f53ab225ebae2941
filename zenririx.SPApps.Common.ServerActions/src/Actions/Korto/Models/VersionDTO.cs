/*
 * A record version carries only the shared record fields and adds nothing of its own.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.Korto.Models
{
    public class VersionDTO : RecordItemDTO
    {
    }
}
