/*
 * Holds five strings (ListItemId, ClientId, ClientSecret, Bucket and RetentionPolicy) as a plain
 * mutable container, where each public property reads and writes its own private backing field
 * with no checks or conversion. The class has the default internal accessibility, so only code in
 * the same assembly can create it. No property depends on another, so they may be set in any
 * order, and any property that is never set stays null.
 */
using zenririx.Common.ServiceData;
using zenririx.SPApps.Common.CamlQuery;
using zenririx.SPApps.Common.ServerActions;
using zenririx.PartnerPortal.Connectors;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using zenririx.SPApps.Common.ServerAPI;
using System.IO;
using zenririx.PartnerPortal.Shared;
using zenririx.SPApps.Common.ServerExpressions;
using System.Net.Http.Formatting;
using Newtonsoft.Json.Linq;
using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;

namespace zenririx.SPApps.Common.ServerActions.Actions.Autodesk.UploadFileToAutodesk
{
    class UploadFileToAutodeskExpressionsResult
    {
        private string _ListItemId;
        private string _ClientId;
        private string _ClientSecret;
        private string _Bucket;
        private string _RetentionPolicy;

        /// <summary>
        /// The empty constructor leaves every field null, so callers fill the values through the
        /// setters.
        /// </summary>
        public UploadFileToAutodeskExpressionsResult()
        {

        }

        public string ListItemId
        {
            get
            {
                return _ListItemId;
            }
            // The setters store values exactly as given, so null or empty strings pass through and
            // callers must check them before use.
            set
            {
                _ListItemId = value;
            }
        }

        public string ClientId
        {
            get
            {
                return _ClientId;
            }
            set
            {
                _ClientId = value;
            }
        }

        public string ClientSecret
        {
            get
            {
                return _ClientSecret;
            }
            set
            {
                _ClientSecret = value;
            }
        }

        public string Bucket
        {
            get
            {
                return _Bucket;
            }
            set
            {
                _Bucket = value;
            }
        }

        public string RetentionPolicy
        {
            get
            {
                return _RetentionPolicy;
            }
            set
            {
                _RetentionPolicy = value;
            }
        }
    }
}
