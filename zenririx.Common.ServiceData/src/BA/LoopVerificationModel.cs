/*
 * Holds the result of a loop check, namely whether a loop was found and which AffectedModel
 * entries form it.
 */
using System.Collections.Generic;

namespace zenririx.Common.ServiceData.BA
{
    public class LoopVerificationModel
    {
        #region Public Properties

        public bool HasLoop { get; set; }

        public List<AffectedModel> ModelsInLoop { get; set; }

        #endregion

        #region Constructor

        public LoopVerificationModel()
        {
            HasLoop = false;
            // The list starts empty, not null, so callers can add to it or count it directly.
            ModelsInLoop = new List<AffectedModel>();
        }

        #endregion
    }
}
