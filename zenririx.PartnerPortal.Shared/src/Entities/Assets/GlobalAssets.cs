using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.Entities.Assets
{
    /// <summary>
    /// One SolutionAssets entry per solution, kept in a plain list with no uniqueness check on
    /// SolutionId.
    /// </summary>
    public class GlobalAssets : List<SolutionAssets>
    {
    }

    /// <summary>
    /// Records which site artifacts one solution added. The JsonProperty Order values fix the key
    /// order in the stored JSON, with SolutionId first.
    /// </summary>
    public class SolutionAssets
    {
        private List<string> _fields;
        private List<string> _ctypes;
        private List<string> _lists;
        private List<string> _pages;
        private List<string> _quickLinks;
        private List<string> _workflows;

        /// <summary>
        /// The SharePoint site id of the current site
        /// </summary>
        [JsonProperty(Order = -1)]
        public Guid SolutionId { get; set; }

        /// <summary>
        /// List of internal field names that were added to the SharePoint site
        /// </summary>
        [JsonProperty(Order = 1)]
        public List<string> SiteFields
        {
            // Each list getter creates an empty list on first read, so callers can add to it
            // without a null check. Assigning null only resets it.
            get
            {
                if (_fields == null)
                {
                    _fields = new List<string>();
                }

                return _fields;
            }
            set
            {
                _fields = value;
            }
        }

        /// <summary>
        /// List of content type names that were added to the SharePoint site
        /// </summary>
        [JsonProperty(Order = 2)]
        public List<string> ContentTypes
        {
            get
            {
                if (_ctypes == null)
                {
                    _ctypes = new List<string>();
                }

                return _ctypes;
            }
            set
            {
                _ctypes = value;
            }
        }

        /// <summary>
        /// List of web relative urls that were added to the SharePoint site
        /// </summary>
        [JsonProperty(Order = 3)]
        public List<string> Lists
        {
            get
            {
                if (_lists == null)
                {
                    _lists = new List<string>();
                }

                return _lists;
            }
            set
            {
                _lists = value;
            }
        }

        /// <summary>
        /// List of page names that were added to the SharePoint site
        /// </summary>
        [JsonProperty(Order = 4)]
        public List<string> Pages
        {
            get
            {
                if (_pages == null)
                {
                    _pages = new List<string>();
                }

                return _pages;
            }
            set
            {
                _pages = value;
            }
        }


        /// <summary>
        /// List of workflow names that were added to the SharePoint site
        /// </summary>
        [JsonProperty(Order = 6)]
        public List<string> Workflows
        {
            get
            {
                if (_workflows == null)
                {
                    _workflows = new List<string>();
                }

                return _workflows;
            }
            set
            {
                _workflows = value;
            }
        }

        /// <summary>
        /// List of Add Custom Action Web Extension quicklink info collected from the ElementManifest.xml files
        /// </summary>
        [JsonProperty(Order = 7)]
        public List<string> QuickLinks
        {
            get
            {
                if (_quickLinks == null)
                {
                    _quickLinks = new List<string>();
                }

                return _quickLinks;
            }
            set
            {
                _quickLinks = value;
            }
        }


        public static SolutionAssets Create(Guid solutionId)
        {
            return new SolutionAssets()
            {
                SolutionId = solutionId
            };
        }

        /// <summary>
        /// Compares URLs ignoring case, so "Lists/Docs" matches "lists/docs". Leading or trailing
        /// slashes must match exactly.
        /// </summary>
        public bool IsListIncluded(string listWebRelativeUrl)
        {
            return Lists.Any(l => string.Equals(l, listWebRelativeUrl, StringComparison.OrdinalIgnoreCase));
        }

    }
}
