/// <summary>
/// A script engine seen as a bag of named values: values are bound by name, scripts run against
/// them, and the counter holds the timeout in seconds.
/// </summary>
internal interface IPropertyBag
{
    ICounter GetCounter();

    void SetValue2(string name, object value);

    object Execute2(string script);
}
