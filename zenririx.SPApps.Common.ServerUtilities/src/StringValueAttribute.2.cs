/*
 * Attaches a string to any code element, and one element may carry several; Value returns exactly
 * what the constructor received.
 */
using System;
using System.Linq;

namespace zenririx.SPApps.Common.ServerUtilities
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class StringValueAttribute : System.Attribute
    {
        private string _value = string.Empty;
        public StringValueAttribute(string value)
        {
            _value = value;
        }

        public string Value { get { return _value; } }
    }
}
