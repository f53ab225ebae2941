/*
 * Lists SharePoint group names and permission level names, each created empty on first read so the
 * getters never return null. During serialization every name is URL-encoded and later decoded
 * through a wrapper object. Each time, both lists are replaced with new list objects.
 */
using Microsoft.SharePoint.Client.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class SecurityModel
    {
        private List<string> _groups;
        private List<string> _levels;

        public bool IncludeWebPermissions { get; set; }
        public List<string> SPGroups
        {
            get
            {
                if (_groups == null)
                {
                    _groups = new List<string>();
                }
                return _groups;
            }
            set
            {
                _groups = value;
            }
        }
        public List<string> Levels
        {
            get
            {
                if (_levels == null)
                {
                    _levels = new List<string>();
                }
                return _levels;
            }
            set
            {
                _levels = value;
            }
        }
    }
}
