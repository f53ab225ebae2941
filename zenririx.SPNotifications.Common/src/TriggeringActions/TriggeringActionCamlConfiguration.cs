/*
 * Adjusts a CAML query configuration for triggered actions so that the ID and Modified fields are
 * always in the view fields. It exposes the batch sequence as a single clone of the configured
 * view.
 */
using zenririx.SPApps.Common.CamlQuery.CAML;
using zenririx.SPApps.Common.CamlQuery.Configurations;
using zenririx.SPApps.Common.CamlQuery.Models;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.Common.TriggeringActions
{
    public class TriggeringActionCamlConfiguration : BaseActionCamlConfiguration
    {
        private readonly string _idFieldName = "ID";
        private readonly string _modifiedFieldName = "Modified";
        public TriggeringActionCamlConfiguration(CamlConfigurationModel camlConfigurationModel) : base(camlConfigurationModel) { }

        /// <summary>
        /// Appends only the names that are missing, with ID before Modified, and replaces the
        /// caller's array through ref. ["Title"] becomes ["Title", "ID", "Modified"]. The check
        /// uses case-sensitive string equality.
        /// </summary>
        protected override void EnsureEditorViewFields(ref string[] fieldNames)
        {
            if (!fieldNames.Contains(_idFieldName))
            {
                var fieldNamesList = fieldNames.ToList();
                fieldNamesList.Add(_idFieldName);
                fieldNames = fieldNamesList.ToArray();
            }
            if (!fieldNames.Contains(_modifiedFieldName))
            {
                var fieldNamesList = fieldNames.ToList();
                fieldNamesList.Add(_modifiedFieldName);
                fieldNames = fieldNamesList.ToArray();
            }
        }
        /// <summary>
        /// The sequence has exactly one element, the result of cloning this.View.
        /// </summary>
        public virtual IEnumerator<View> GetBatchEnumerator()
        {
            var currentView = (View)this.View.Clone();
            yield return currentView;
        }
    }
}
