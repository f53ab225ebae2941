/*
 * Carries a reference id, an API key and a full URL as plain get/set properties, with no checks on
 * their values. The constructor sets ReferenceId to Guid.Empty, the same as the field's default,
 * so an unset id reads as Guid.Empty while the key and URL start null.
 */
using System;

namespace zenririx.Common.ServiceData.TriggeringActions.TriggeredActions
{
    public class TriggeredActionHttpTriggerModel
    {
        private Guid _referenceId;
        private string _apiKey;
        private string _fullURL;

        public TriggeredActionHttpTriggerModel() {
            ReferenceId = Guid.Empty;
        }

        public Guid ReferenceId
        {
            get { return this._referenceId; }
            set { this._referenceId = value; }
        }

        public string APIKey
        {
            get { return this._apiKey; }
            set { this._apiKey = value; }
        }

        public string FullURL
        {
            get { return this._fullURL; }
            set { this._fullURL = value; }
        }
    }
}
