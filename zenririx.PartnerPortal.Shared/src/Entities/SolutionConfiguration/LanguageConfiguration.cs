/*
 * Holds a packaging flag and the supported UI language list. The list is created empty on first
 * read, so it never returns null, and assigning null only resets it until the next read.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class LanguageConfiguration
    {
        private List<string> _supportedUILanguages;

        public bool PackageLanguagesOption { get; set; }
        public List<string> SupportedUILanguages
        {
            get
            {
                if (_supportedUILanguages == null)
                {
                    _supportedUILanguages = new List<string>();
                }
                return _supportedUILanguages;
            }
            set
            {
                _supportedUILanguages = value;
            }
        }
    }
}
