/*
 * Holds a connector's internal name, display name and configured flag as plain get/set properties
 * over private fields. No validation or defaults are applied, so both names start as null and
 * IsConfigured starts false until a caller sets them.
 */
namespace zenririx.Common.ServiceData.BA.Connectors
{
    public class ConnectorConfigurationStateDTO
    {

        private string _internalName;
        public string InternalName
        {
            get
            {
                return _internalName;
            }
            set
            {
                _internalName = value;
            }
        }

        private string _displayName;
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }

        private bool _isConfigured;
        public bool IsConfigured
        {
            get
            {
                return _isConfigured;
            }
            set
            {
                _isConfigured = value;
            }
        }



    }
}
