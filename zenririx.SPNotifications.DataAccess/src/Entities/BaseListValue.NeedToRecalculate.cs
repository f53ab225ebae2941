using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public partial class BaseListValue
    {
        /// <summary>
        /// Set on the values a calculated expression recalculation is about to process; kept in
        /// memory only (no column).
        /// </summary>
        [NotMapped]
        public bool NeedToRecalculate { get; set; }
    }
}
