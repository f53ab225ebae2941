/*
 * Plain data holders: one aggregated value of an item with its parent and folder flag, and the run
 * state of a configuration.
 */
using zenririx.Common.ServiceData.Calculations;

namespace zenririx.SPNotifications.DataAccess.Models
{
    public class AggregationValueModel
    {
        public int ItemId { get; set; }
        public int ParentId { get; set; }
        public object Value { get; set; }
        public int AggregationId { get; set; }
        public bool IsFolder { get; set; }
        public string RelationshipRawValue { get; set; }
    }

    public class ConfigurationRunState 
    {
        public string Info { get; set; }
        public bool Disabled { get; set; }
        public bool NeedToDelete { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Disabling is not stored; every read parses Info as JSON through InfoModel.FromJson.
        /// </summary>
        public bool Disabling => InfoModel.FromJson(this.Info).Disabling;
    }
}
