/*
 * Attribute that attaches a string to any code element; AllowMultiple lets one element carry
 * several values.
 */
using System;

namespace zenririx.SPApps.Common.ServerUtilities;

[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public class StringValueAttribute : System.Attribute
{
    #region Property
    private string _value = string.Empty;

    public string Value { get { return _value; } }
    #endregion

    #region Constructor
    public StringValueAttribute(string value)
    {
        // The only constructor always overwrites the empty-string initializer, so Value is
        // whatever was passed, including null.
        _value = value;
    }
    #endregion
}
