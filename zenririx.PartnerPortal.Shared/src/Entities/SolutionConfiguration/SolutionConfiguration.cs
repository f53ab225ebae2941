/*
 * Holds one solution's configuration. This covers element lists (case files with sub items, lists
 * and libraries, pages, a navigation tree, and list content and list permission entries), the
 * security, AI and language sections, and component ids and flags. Every collection and section
 * getter creates an empty value when its field is null, so these getters never return null and the
 * JSON carries empty values rather than nulls. Serialize and Deserialize round-trip through
 * Newtonsoft JSON, with Title, Url and security names URL-encoded in the JSON and decoded in
 * memory. GoThroughAllElement is the shared walk behind that encoding, and Clone copies through
 * the same JSON path.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;
using zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    [Serializable]
    public class SolutionConfiguration
    {
        /// <summary>
        /// Backing fields for the lazy getters below; a setter may store null, and the next read
        /// replaces it with a new empty instance.
        /// </summary>
        private List<CaseFileConfiguration> _caseFiles;
        private List<PageConfiguration> _pages;
        private List<NavigationLinkConfiguration> _navLinks;
        private List<ListLibraryConfigurationModel> _listsLibraries;
        private List<ListContentItemConfiguration> _listContentItems;
        private List<ListPermissionsConfiguration> _listPermissions;
        private SecurityModel _security;
        private AIModel _ai;
        private LanguageConfiguration _language;        
        public List<CaseFileConfiguration> CaseFiles
        {
            get
            {
                if (_caseFiles == null)
                {
                    _caseFiles = new List<CaseFileConfiguration>();
                }
                return _caseFiles;
            }
            set
            {
                _caseFiles = value;
            }
        }
        public List<PageConfiguration> Pages
        {
            get
            {
                if (_pages == null)
                {
                    _pages = new List<PageConfiguration>();
                }
                return _pages;
            }
            set
            {
                _pages = value;
            }
        }        
        public List<ListLibraryConfigurationModel> ListsLibraries
        {
            get
            {
                if (_listsLibraries == null)
                {
                    _listsLibraries = new List<ListLibraryConfigurationModel>();
                }
                return _listsLibraries;
            }
            set
            {
                _listsLibraries = value;
            }
        }       
        public List<ListContentItemConfiguration> ListContentItems
        {
            get
            {
                if (_listContentItems == null)
                {
                    _listContentItems = new List<ListContentItemConfiguration>();
                }
                return _listContentItems;
            }
            set
            {
                _listContentItems = value;
            }
        }       
        public List<ListPermissionsConfiguration> ListPermissions
        {
            get
            {
                if (_listPermissions == null)
                {
                    _listPermissions = new List<ListPermissionsConfiguration>();
                }
                return _listPermissions;
            }
            set
            {
                _listPermissions = value;
            }
        }       
        public List<NavigationLinkConfiguration> NavLinks { get 
            {
                if (_navLinks == null)
                {
                    _navLinks = new List<NavigationLinkConfiguration>();
                }
                return _navLinks;
            }
            set
            {
                _navLinks = value;
            }
        }
        public SecurityModel Security { 
            get
            {
                if (_security == null)
                {
                    _security = new SecurityModel();
                }
                return _security;
            }
            set
            {
                _security = value;
            } 
        }
        public AIModel AI { 
            get
            {
                if (_ai == null)
                {
                    _ai = new AIModel();
                }
                return _ai;
            }
            set
            {
                _ai = value;
            }
        }
        public LanguageConfiguration Language {
            get
            {
                if (_language == null)
                {
                    _language = new LanguageConfiguration();
                }
                return _language;
            }
            set
            {
                _language = value;
            }
        }


        /// <summary>
        /// Plain values with no lazy default; Serialize encodes none of these strings.
        /// </summary>
        public string Id { get; set; }
        public bool IncludeSiteInformation { get; set; }
        public bool IncludeSiteLogo { get; set; }
        public bool IncludeSiteFooter { get; set; }
        public bool OverrideExistingNavLinks { get; set; }
        public string ClientSideSolutionProductId { get; set; }
        public string CommandActionsComponentId { get; set; }
        public string CommandActionsCustomizerComponentId { get; set; }
        public string SkyFormsComponentId { get; set; }
        public string FormCustomizerComponentId { get; set; }
        public string DataLookupFieldComponentId { get; set; }
        public string ActionButtonsComponentId { get; set; }
        public string ListComponentId { get; set; }
        public string LegacyUISwitcherComponentId { get; set; }

        public bool DisableSendMailAPIMigration { get; set; }

        /// <summary>
        /// Encodes this instance in place, serializes it, then decodes it, so during the call its
        /// Title, Url and security names hold encoded text. SPGroups and Levels come back as new
        /// list objects, so references taken before the call no longer point at the model's lists.
        /// If SerializeObject throws, the decode step is skipped and the instance stays encoded.
        /// </summary>
        public string Serialize()
        {
            EncodeUrls();

            var serializedString = JsonConvert.SerializeObject(this);

            DecodeUrls();

            return serializedString;
        }

        /// <summary>
        /// Null or empty input returns null without parsing, and the JSON literal null also yields
        /// null, which the ?. call skips. Any parsed result is decoded before it is returned.
        /// </summary>
        public static SolutionConfiguration Deserialize(string strConfiguration)
        {
            SolutionConfiguration config = null;

            if (!String.IsNullOrEmpty(strConfiguration))
            {
                config = JsonConvert.DeserializeObject<SolutionConfiguration>(strConfiguration);
            }

            config?.DecodeUrls();

            return config;
        }

        /// <summary>
        /// Visits each element in a fixed order: each case file followed by its sub items, then
        /// lists and libraries, pages, the navigation tree, list content items and list
        /// permissions. Security names are not visited here; GoThroughSecurity covers them. Reading
        /// the lazy properties here creates any lists that are missing.
        /// </summary>
        public void GoThroughAllElement(Action<SolutionElementConfiguration> fn)
        {
            CaseFiles.ForEach(dossier =>
            {
                fn.Invoke(dossier);

                // A case file with null SubItems has no sub items to visit.
                dossier.SubItems?.ForEach(sublist =>
                {
                    fn.Invoke(sublist);
                });
            });

            ListsLibraries.ForEach(list =>
            {
                fn.Invoke(list);
            });            

            Pages.ForEach(page =>
            {
                fn.Invoke(page);
            });

            GoThroughNavigationTreeNodes(fn, NavLinks);

            ListContentItems.ForEach(listContent =>
            {
                fn.Invoke(listContent);
            });

            ListPermissions.ForEach(listPermission =>
            {
                fn.Invoke(listPermission);
            });
        }

        /// <summary>
        /// Goes depth-first with each parent before its children: a node A with children B and C,
        /// where B has child D, gives A, B, D, C.
        /// </summary>
        private void GoThroughNavigationTreeNodes(Action<SolutionElementConfiguration> fn, List<NavigationLinkConfiguration> nodes)
        {
            if (nodes != null)
            {
                nodes.ForEach(x =>
                {
                    fn.Invoke(x);
                    GoThroughNavigationTreeNodes(fn, x.Links);
                });
            }
        }

        /// <summary>
        /// Strings cannot be changed in place, so each name is wrapped in a SecurityObject and
        /// handed to fn, and the list is rebuilt from the returned Names. Groups are processed
        /// before levels.
        /// </summary>
        private void GoThroughSecurity(Action<SecurityObject> fn)
        {
            if (Security != null)
            {
                if (Security.SPGroups != null)
                {
                    Security.SPGroups = Security.SPGroups.Select(x =>
                    {
                        var sobj = new SecurityObject()
                        {
                            Name = x
                        };
                        fn.Invoke(sobj);
                        return sobj.Name;
                    }).ToList();
                }
                if (Security.Levels != null)
                {
                    Security.Levels = Security.Levels.Select(x =>
                    {
                        var sobj = new SecurityObject()
                        {
                            Name = x
                        };
                        fn.Invoke(sobj);
                        return sobj.Name;
                    }).ToList();
                }
            }
        }

        /// <summary>
        /// Collects case files, their sub items, and lists and libraries, in walk order, into a new
        /// list on each call. The elements are the model's own objects, and duplicates are kept.
        /// </summary>
        public List<ListConfiguration> GetSolutionAllLists()
        {
            var allListUrls = new List<ListConfiguration>();
            CaseFiles.ForEach(dossier =>
            {
                allListUrls.Add(dossier);

                dossier.SubItems?.ForEach(sublist =>
                {
                    allListUrls.Add(sublist);
                });
            });

            ListsLibraries.ForEach(list =>
            {
                allListUrls.Add(list);
            });

            return allListUrls;
        }

        /// <summary>
        /// Makes a deep copy through JSON, so the copy shares no objects with this instance and
        /// carries only what serialization writes. Serialize's temporary in-place encoding applies
        /// here too.
        /// </summary>
        public SolutionConfiguration Clone()
        {
            string strConfiguration = this.Serialize();

            return Deserialize(strConfiguration);
        }

        /// <summary>
        /// Compares Url ordinally and case-insensitively with no other normalization:
        /// "/sites/a/Lists/X" matches "/SITES/A/lists/x" but not "/sites/a/Lists/X/". A null
        /// argument matches an entry whose Url is null.
        /// </summary>
        public bool IncludeListContent(string listServerRelativeUrl)
        {            
            return this.ListContentItems.Any(listcontent => String.Equals(listcontent.Url, listServerRelativeUrl, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Uses the same matching rule as IncludeListContent, applied to ListPermissions.
        /// </summary>
        public bool IncludeListPermissions(string listServerRelativeUrl)
        {            
            return this.ListPermissions.Any(listperm => String.Equals(listperm.Url, listServerRelativeUrl, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Encodes only Title, Url and security names; ids, component ids, approved agents, UI
        /// languages and sub-item fields such as FolderNameFormat stay unchanged.
        /// </summary>
        private void EncodeUrls()
        {
            GoThroughAllElement(
                element =>
                {
                    element.Title = HttpUtility.UrlKeyValueEncode(element.Title);
                    element.Url = HttpUtility.UrlKeyValueEncode(element.Url);
                });

            GoThroughSecurity(
                obj =>
                {
                    obj.Name = HttpUtility.UrlKeyValueEncode(obj.Name);
                });
        }

        /// <summary>
        /// Decodes the same fields that EncodeUrls encodes, through the same walks, so the encoded
        /// and decoded sets stay in step.
        /// </summary>
        private void DecodeUrls()
        {
            GoThroughAllElement(
                element =>
                {
                    element.Title = HttpUtility.UrlKeyValueDecode(element.Title);
                    element.Url = HttpUtility.UrlKeyValueDecode(element.Url);
                });

            GoThroughSecurity(
                obj =>
                {
                    obj.Name = HttpUtility.UrlKeyValueDecode(obj.Name);
                });
        }
    }
}
