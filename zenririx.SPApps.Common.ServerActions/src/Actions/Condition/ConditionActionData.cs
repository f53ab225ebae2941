/*
 * Holds a condition action's two branches, IfYes and IfNo, each a list of BaseActionData. Both
 * default to empty lists rather than null when not assigned.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace zenririx.SPApps.Common.ServerActions.Actions.Condition
{
    public class ConditionActionData : BaseActionData
    {
        public ConditionActionData() { /* Used for deserialization */}
        private List<BaseActionData> _ifYes = new List<BaseActionData>();
        public List<BaseActionData> IfYes { get => _ifYes; set => _ifYes = value; }
        private List<BaseActionData> _ifNo = new List<BaseActionData>();
        public List<BaseActionData> IfNo { get => _ifNo; set => _ifNo = value; }
    }
}
