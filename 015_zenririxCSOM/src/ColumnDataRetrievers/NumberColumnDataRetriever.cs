using Microsoft.SharePoint.Client;

using Newtonsoft.Json;

using zenririx.CSOM.ColumnDataRetrievers.JSONModels;

using System;

namespace zenririx.CSOM.ColumnDataRetrievers
{
    /// <summary>
    /// Chosen by the factory for fields of type "Number".
    /// </summary>
    [ColumnDataRetriever("Number")]
    public class NumberColumnDataRetriever : ColumnDataRetrieverBase
    {
        protected FieldNumber Field;

        public NumberColumnDataRetriever(RetrieveDataInfo info) : base(info) { }

        public override bool PrepareData(ClientContext context)
        {
            List list = context.Web.Lists.GetById(RetrieveInfo.ListId);
            // Looks the field up by its internal name; only its schema XML is loaded.
            Field = list.Fields.GetFieldByInternalName<FieldNumber>(RetrieveInfo.FieldName);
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
                // Any occurrence of "percentage", in any case, anywhere in the schema XML counts
                // as percentage format.
                bool isPercentage = this.Field.SchemaXml.ToLower().Contains("percentage");

                js = JsonConvert.SerializeObject(new NumberColumnData()
                {
                    IsPercentage = isPercentage
                });
            }
            return js;
        }
    }
}
