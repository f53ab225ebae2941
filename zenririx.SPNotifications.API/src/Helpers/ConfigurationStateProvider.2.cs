/*
 * Turns a configuration's disabled flag and its JSON state info into an EConfigurationState, and
 * reports whether that info records errors.
 */
using zenririx.Common.ServiceData.BA.Maintenance;
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.API.Helpers
{
    internal class ConfigurationStateProvider
    {
        public static EConfigurationState GetEnumValue(bool disabled, string stateInfo)
        {
            EConfigurationState state = EConfigurationState.Default;
            InfoModel info = InfoModel.FromJson(stateInfo);
            // The checks run in priority order: initializing without errors, then disabled, then
            // disabling. For example, disabled=true with error-free initializing info yields
            // Initializing. If nothing matches, the state stays Default.
            if (info.Initializing && !info.HasErrors)
            {
                state = EConfigurationState.Initializing;
            }
            else if (disabled)
            {
                state = EConfigurationState.Off;
            }
            else if (info.Disabling)
            {
                state = EConfigurationState.Disabling;
            }
            return state;
        }

        public static bool HasErrors(string stateInfo)
        {
            InfoModel info = InfoModel.FromJson(stateInfo);
            return info.HasErrors;
        }
    }
}
