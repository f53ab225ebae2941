using System.ComponentModel.DataAnnotations.Schema;

namespace zenririx.SPNotifications.DataAccess.Entities
{
    public partial class WebHookActionDefinition
    {
        /// <summary>
        /// Set by a delete action on the definitions it removes in its unit of work (not stored), so
        /// that the definitions still read under the same state key can tell which are going away
        /// (004's BaseDeleteAction removes the list's event receivers only when all of them are).
        /// </summary>
        [NotMapped]
        public bool IsActionDeleted { get; set; }
    }
}
