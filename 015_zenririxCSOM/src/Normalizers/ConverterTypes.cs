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
    }
}
