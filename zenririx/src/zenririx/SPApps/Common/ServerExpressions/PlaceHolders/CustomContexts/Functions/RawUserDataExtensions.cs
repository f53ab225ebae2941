using zenririx.CSOM.Normalizers.FieldValues;

namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions
{
    /// <summary>
    /// How a mentioned user is written out.
    /// </summary>
    public static class RawUserDataExtensions
    {
        /// <summary>
        /// "Display name &lt;e-mail&gt;", or the part that is known (else the login key).
        /// </summary>
        public static string DebugToString(this RawUserData user)
        {
            var name = !string.IsNullOrEmpty(user.DisplayName) ? user.DisplayName : user.Key;
            return string.IsNullOrEmpty(user.Email) ? name : (string.IsNullOrEmpty(name) ? user.Email : $"{name} <{user.Email}>");
        }
    }
}
