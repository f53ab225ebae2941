/*
 * Enumerates the ways a model can be handled during transfer.
 */
namespace zenririx.SPNotifications.API.Transfer
{
    public enum EModelTransferType
    {
        Delete,
        Ignore,
        Skip,
        Recreate,
        Update,
        Add
    }
}
