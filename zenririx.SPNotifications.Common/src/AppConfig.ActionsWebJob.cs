using System;
using System.Configuration;
using System.Linq;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.Common
{
    public static partial class AppConfig
    {
        /// <summary>
        /// Timeout, in minutes, of the transaction an actions job action first runs in (004's
        /// BaseTransactionalAction); appSettings "TimeoutMinutes", 10 when not set.
        /// </summary>
        public static int TimeoutMinutes => AppConfig.GetIntSetting("TimeoutMinutes", 10);

        /// <summary>
        /// The webhook definition kinds a metadata inheritance delete removes (004's
        /// BaseDeleteMetadataAction): appSettings "MIActionConfigCleanUpActionTypes", ActionType names
        /// separated by ',' or ';'; when not set, the two kinds InitMetadataAction stores
        /// (MetadataRecalculateSource, MetadataRecalculateTarget).
        /// </summary>
        public static ActionType[] MIActionConfigCleanUpActionTypes
        {
            get
            {
                var setting = ConfigurationManager.AppSettings["MIActionConfigCleanUpActionTypes"];
                if (string.IsNullOrWhiteSpace(setting))
                {
                    return new[] { ActionType.MetadataRecalculateSource, ActionType.MetadataRecalculateTarget };
                }
                return setting.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(name => (ActionType)Enum.Parse(typeof(ActionType), name.Trim(), true))
                    .ToArray();
            }
        }
    }
}
