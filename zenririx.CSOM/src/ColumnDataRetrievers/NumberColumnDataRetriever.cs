/*
 * Handles "Number" fields. PrepareData queues a load of the field's SchemaXml, looked up by
 * internal name. GetColumnInfo reads the Percentage attribute from that XML and emits it as JSON,
 * or returns an empty string if PrepareData never ran.
 */
using Microsoft.SharePoint.Client;

using Newtonsoft.Json;

using zenririx.CSOM.ColumnDataRetrievers.JSONModels;

using System;
using System.Xml.Linq;

namespace zenririx.CSOM.ColumnDataRetrievers
{
    [ColumnDataRetriever("Number")]
    public class NumberColumnDataRetriever : ColumnDataRetrieverBase
    {
        protected FieldNumber Field;

        public NumberColumnDataRetriever(RetrieveDataInfo info) : base(info) { }

        public override bool PrepareData(ClientContext context)
        {
            List list = context.Web.Lists.GetById(RetrieveInfo.ListId);
            // The lookup is by internal name, so FieldName must hold the internal name rather than
            // the display title.
            Field = list.Fields.GetFieldByInternalName<FieldNumber>(RetrieveInfo.FieldName);
            // Only SchemaXml is requested, which is the only property GetColumnInfo reads.
            context.Load(Field, f => f.SchemaXml);
            return true;
        }

        public override string GetColumnInfo()
        {
            string js = String.Empty;
            if (this.Field == null)
            {
                js = base.GetColumnInfo();
            }
            else
            {
                // A "Percentage" attribute on the field element with the value "TRUE", in any case,
                // counts as percentage format.
                bool isPercentage = String.Equals((string)XElement.Parse(this.Field.SchemaXml).Attribute("Percentage"), "TRUE", StringComparison.OrdinalIgnoreCase);

                // A missing attribute casts to a null string, so IsPercentage is false. With
                // Percentage="TRUE" the output is {"IsPercentage":true}. Malformed SchemaXml makes
                // XElement.Parse throw.
                js = JsonConvert.SerializeObject(new NumberColumnData()
                {
                    IsPercentage = isPercentage
                });
            }
            return js;
        }
    }
}
