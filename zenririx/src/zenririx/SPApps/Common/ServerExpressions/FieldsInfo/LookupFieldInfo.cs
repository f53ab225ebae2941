/*
 * Extends FieldInfo with where a lookup points: the target list by URL and id, the target web by
 * URL and id, the displayed field, and whether the column is a data connector or a dependent
 * lookup. PopulateFromDataConnection fills these from a data connection and returns the same
 * instance for chaining.
 */
using zenririx.PartnerPortal.Shared.DataConnectorField.DataConnection;
using zenririx.SPApps.Common.ServerUtilities.Urls;
using System;

namespace zenririx.SPApps.Common.ServerExpressions.FieldsInfo
{
    public class LookupFieldInfo : FieldInfo
    {
        private string lookupListUrl;
        /// <summary>
        /// Kept as a string, unlike the Guid web id; FieldLookup.LookupList and the data
        /// connection's LookupListId are both assigned to it.
        /// </summary>
        private string lookupListId;
        private string lookupWeb;
        private Guid lookupWebId;
        private string lookupField;
        private bool isDataConnector;
        private bool isDependentLookup;

        public LookupFieldInfo(string internalName, string fieldType, string title = "") : base(internalName, fieldType, title)
        {
        }

        public string LookupListUrl
        {
            get
            {
                return this.lookupListUrl;
            }

            set
            {
                this.lookupListUrl = value;
            }
        }

        public string LookupListId
        {
            get
            {
                return this.lookupListId;
            }

            set
            {
                this.lookupListId = value;
            }
        }

        public string LookupWeb
        {
            get
            {
                return this.lookupWeb;
            }

            set
            {
                this.lookupWeb = value;
            }
        }

        public Guid LookupWebId
        {
            get
            {
                return this.lookupWebId;
            }

            set
            {
                this.lookupWebId = value;
            }
        }

        public string LookupField
        {
            get
            {
                return this.lookupField;
            }

            set
            {
                this.lookupField = value;
            }
        }

        public bool IsDataConnector
        {
            get
            {
                return this.isDataConnector;
            }

            set
            {
                this.isDataConnector = value;
            }
        }

        public bool IsDependentLookup
        {
            get
            {
                return this.isDependentLookup;
            }

            set
            {
                this.isDependentLookup = value;
            }
        }

        public LookupFieldInfo PopulateFromDataConnection(AnySPListDataConection dataConnection, bool allowMultipleValues)
        {
            IsDataConnector = true;
            AllowMultiple = allowMultipleValues;
            // SiteUrl gets a leading slash before normalizing; LookupWeb keeps this value, while
            // the list URL below is built from a copy with trailing slashes trimmed.
            string siteUrl = UrlsHelper.NormalizeRelativeUrl(@"/" + dataConnection.SiteUrl);
            LookupWeb = siteUrl;
            string lookupListUrl = dataConnection.LookupListUrl;

            // The list URL is the web URL plus the list path, each normalized with a leading
            // slash. Example: SiteUrl sites/a and LookupListUrl Lists/B join the web part from
            // /sites/a, trailing slashes removed, with /Lists/B before a final normalization.
            string webUrl = UrlsHelper.NormalizeRelativeUrl(@"/" + siteUrl.Trim().TrimEnd(new char[] { '/' }));
            string listUrl = UrlsHelper.NormalizeRelativeUrl(@"/" + lookupListUrl);

            lookupListUrl = UrlsHelper.NormalizeRelativeUrl(webUrl + listUrl);
            LookupListUrl = lookupListUrl;
            // LookupWebId is not set from the connection and keeps its current value, Guid.Empty
            // for a fresh instance.
            LookupListId = dataConnection.LookupListId;
            LookupField = dataConnection.DisplayField;

            return this;
        }
    }
}
