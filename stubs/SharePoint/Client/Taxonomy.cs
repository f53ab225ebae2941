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
        internal TaxonomyFieldValueCollection(ClientRuntimeContext context, IEnumerable<TaxonomyFieldValue> values) { AddRange(values); }
    }

    /// <summary>
    /// TaxonomyField here adds nothing to FieldLookup; the real class also has its own members such
    /// as TermSetId and SspId.
    /// </summary>
    public class TaxonomyField : FieldLookup
    {
        internal TaxonomyField(ClientContext c, Func<FieldData> f, List l, Web w, string n) : base(c, f, l, w, n) { }
    }
}
