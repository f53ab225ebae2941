/*
 * Holds one string fixed at construction and exposes it through Value. StringEnum reads it from
 * enum fields by reflection.
 */
using System;

namespace zenririx.PartnerPortal.Shared.ServerUtilities.StringEnum
{
    public class StringValueAttribute : Attribute
    {
        #region Fields

        private string _value = "";

        #endregion

        #region Constructor

        public StringValueAttribute(string value)
        {
            _value = value;
        }

        #endregion

        #region Properties

        public string Value => _value;

        #endregion
    }
}
