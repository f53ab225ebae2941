/*
 * Holds a configuration's run state: disabled and deletion flags, plus JSON Info text whose parsed
 * Disabling flag is exposed read-only.
 */
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.DataAccess.Models
{
    public class ConfigurationRunState
    {
        public string Info { get; set; }

        public bool Disabled { get; set; }

        public bool NeedToDelete { get; set; }

        public bool IsDeleted { get; set; }

        public bool Disabling
        {
            get
            {
                // Info is parsed again on every read.
                return InfoModel.FromJson(this.Info).Disabling;
            }
        }
    }
}
