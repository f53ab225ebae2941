namespace zenririx.SPApps.Common.ServerExpressions.FieldsInfo
{
    /// <summary>
    /// Tells whether a field holds more than one value.
    /// </summary>
    public interface IMultipleValuesInfo
    {
        bool AllowMultiple { get; set; }
    }
}
