/*
 * Turns a configuration's disabled flag and its JSON state info into one state value, and
 * separately reports whether that state info records errors. Both methods parse the JSON afresh on
 * each call.
 */
using zenririx.Common.ServiceData.BA.Maintenance;
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.API.Helpers
{
    internal class ConfigurationStateProvider
    {
        /// <summary>
        /// The checks run in priority order: Initializing only when there are no errors, then
        /// Disabled, then Disabling, and otherwise None. For example, initializing with errors and
        /// disabled true gives Disabled, while initializing with errors and disabled false falls
        /// through to the Disabling check.
        /// </summary>
        public static EConfigurationState GetEnumValue(bool disabled, string stateInfo)
        {
            var stateEnumValue = EConfigurationState.None;

            var parsedInfo = InfoModel.FromJson(stateInfo);
            if (parsedInfo.Initializing && !parsedInfo.HasErrors)
            {
                stateEnumValue = EConfigurationState.Initializing;
            }
            else if (disabled)
            {
                stateEnumValue = EConfigurationState.Disabled;
            }
            else if (parsedInfo.Disabling)
            {
                stateEnumValue = EConfigurationState.Disabling;
            }

            return stateEnumValue;
        }

        public static bool HasErrors(string stateInfo)
        {
            var parsedInfo = InfoModel.FromJson(stateInfo);

            return parsedInfo.HasErrors;
        }
    }
}
