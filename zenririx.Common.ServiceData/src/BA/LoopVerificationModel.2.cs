/*
 * Holds the result of a loop check: a new instance reports no loop and an empty, non-null list of
 * models in the loop.
 */
using zenririx.Common.ServiceData.BA.Maintenance;
using zenririx.Common.ServiceData.Calculations.Aggregations;
using System.Collections.Generic;
using System.Web;

namespace zenririx.Common.ServiceData.BA
{
    public class LoopVerificationModel
    {
        public LoopVerificationModel()
        {
            HasLoop = false;
            ModelsInLoop = new List<AffectedModel>();
        }
        public bool HasLoop { get; set; }
        public List<AffectedModel> ModelsInLoop { get; set; }
    }
}
