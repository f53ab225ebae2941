/*
 * Holds a scope action's data as three action lists: Actions, IsSuccessful and HasFailed, each of
 * BaseActionData. The parameterless constructor supports deserialization, and every list defaults
 * to empty rather than null when its property is not assigned.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace zenririx.SPApps.Common.ServerActions.Actions.Condition
{
    public class ScopeActionData : BaseActionData
    {
        public ScopeActionData() { /* Used for deserialization */}
        private List<BaseActionData> _actions = new List<BaseActionData>();
        public List<BaseActionData> Actions { get => _actions; set => _actions = value; }
        private List<BaseActionData> _isSuccessful = new List<BaseActionData>();
        public List<BaseActionData> IsSuccessful { get => _isSuccessful; set => _isSuccessful = value; }
        private List<BaseActionData> _hasFailed = new List<BaseActionData>();
        public List<BaseActionData> HasFailed { get => _hasFailed; set => _hasFailed = value; }
    }
}
