/*
 * Plain holder of a nullable item id and three URL strings, with no behavior of its own.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.TransferActionCommon
{
    internal class TransferActionOutputs
    {
        public TransferActionOutputs()
        {
        }

        public int? ItemID { get; set; }
        public string Url { get; set; }
        public string ServerRelativeUrl { get; set; }
        public string LibraryRelativeUrl { get; set; }
    }
}
