namespace zenririx.CSOM.Normalizers
{
    /// <summary>
    /// Names the direction or mode in which a field converter runs.
    /// </summary>
    public enum ConverterTypes
    {
        ToRaw,
        FromRaw,
        Set,
        SetSystemUpdate,
        WRITE = Set,
        All = Set,
        Edit = SetSystemUpdate,
        None = ToRaw,
        Default = ToRaw,
        // 019's placeholders convert raw values as FromRaw does (names joined).
        Expressions = FromRaw,
        PlaceHolders = FromRaw,
        // 019's lookup placeholder reads the looked-up items' values as ToRaw gives them.
        LookupData = ToRaw,
        // 004's processors write values through ValidateUpdateListItem (Set); its expression values manager reads items (ToRaw).
        Update = Set,
        DEFAULT = Set,
        Read = ToRaw,
        // 013's expression test turns the item's client values into the raw text the placeholders read, with no site culture.
        LocaleInvariant = ToRaw,
    }
}
