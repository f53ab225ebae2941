// The files of this part read some of their strings through e.qx(<n>) and e.pq(<n>), a class that is
// missing from the code base. Those strings are hidden on purpose: nothing is decoded here, each call
// returns a placeholder made from its number.
namespace zenririx.SPApps.Common.ServerActions
{
    internal static class e
    {
        public static string qx(int n)
        {
            return "qx(" + n + ")";
        }

        public static string pq(int n)
        {
            return "pq(" + n + ")";
        }
    }
}
