// Stand-in for Microsoft.SharePoint.Client.Taxonomy: TaxonomyField, TaxonomyFieldValue and
// TaxonomyFieldValueCollection (managed metadata values as kept in items).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.StandIn;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomyFieldValue
    {
        public string Label { get; set; }
        public string TermGuid { get; set; }
        public int WssId { get; set; } = -1;
    }

    public class TaxonomyFieldValueCollection : List<TaxonomyFieldValue>
    {
        public TaxonomyFieldValueCollection(ClientRuntimeContext context, string fieldValue, Field creatingField)
        {
            foreach (var part in (fieldValue ?? "").Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var p = part.Split('|');
                if (p.Length == 2) Add(new TaxonomyFieldValue { Label = p[0], TermGuid = p[1] });
            }
        }
        internal TaxonomyFieldValueCollection(ClientRuntimeContext context, IEnumerable<TaxonomyFieldValue> values) { AddRange(values); }
        public void PopulateFromLabelGuidPairs(string text)
        {
            Clear();
            AddRange(new TaxonomyFieldValueCollection(null, text.Replace(";", ";#"), null));
        }
    }

    public class TaxonomyField : FieldLookup
    {
        internal TaxonomyField(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { }
        public Guid TermSetId { get => Data.TermSetId; set => Data.TermSetId = value; }
        public Guid SspId { get => Data.SspId; set => Data.SspId = value; }
        public bool IsKeyword => false;
        public void SetFieldValueByValue(ListItem item, TaxonomyFieldValue taxValue) => item[InternalName] = taxValue;
        public void SetFieldValueByValueCollection(ListItem item, TaxonomyFieldValueCollection taxValueCollection) => item[InternalName] = taxValueCollection;
        public void SetFieldValueByCollection(ListItem item, IEnumerable<Term> terms, int lcid) => item[InternalName] = new TaxonomyFieldValueCollection(null, terms.Select(t => new TaxonomyFieldValue { Label = t.Name, TermGuid = t.Id.ToString() }));
        public ClientResult<string> GetValidatedString(TaxonomyFieldValue value) => new ClientResult<string>($"{value.WssId};#{value.Label}|{value.TermGuid}");
    }

    public class Term
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
