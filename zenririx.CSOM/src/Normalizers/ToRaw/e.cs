// UserLookupCache reads one of its strings through e.ci(<n>), a class that is missing from the code base. That
// string is hidden on purpose: nothing is decoded here, the call returns a placeholder made from its number.
namespace zenririx.CSOM.Normalizers.ToRaw
{
    internal static class e
    {
        public static string ci(int n)
        {
            return "ci(" + n + ")";
        }
    }
}
