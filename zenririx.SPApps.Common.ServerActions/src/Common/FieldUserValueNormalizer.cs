namespace zenririx.CSOM.Normalizers.FieldValues
{
    /// <summary>
    /// Turns a person entry of a people field into the user value the actions pass to EnsureUser:
    /// its login key, or its e-mail when the entry has no key.
    /// </summary>
    public static class FieldUserValueNormalizer
    {
        public static string Normalize(RawUserData user)
        {
            return !string.IsNullOrEmpty(user?.Key) ? user.Key : user?.Email;
        }
    }
}
