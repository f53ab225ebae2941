/*
 * Describes which lists a named configuration affects: one source list and any number of target
 * lists, each an AffectedListModel, plus a VerifySelf flag. The flag starts false, while the list
 * fields start null, so readers must check them before use.
 */
namespace zenririx.Common.ServiceData.BA
{
    using System.Collections.Generic;

    public class AffectedModel
    {
        string configurationName;
        bool verifySelf;
        AffectedListModel affectedSourceList;
        List<AffectedListModel> affectedTargetList;
        public AffectedModel()
        {
            // Goes through the property, which stores the same false the field would hold by
            // default.
            this.VerifySelf = false;
        }

        public string ConfigurationName
        {
            get
            {
                return this.configurationName;
            }

            set
            {
                this.configurationName = value;
            }
        }

        public bool VerifySelf
        {
            get
            {
                return this.verifySelf;
            }

            set
            {
                this.verifySelf = value;
            }
        }

        public AffectedListModel AffectedSourceList
        {
            get
            {
                return this.affectedSourceList;
            }

            set
            {
                this.affectedSourceList = value;
            }
        }

        /// <summary>
        /// Null until assigned, not an empty list, so loops over it need a null check first.
        /// </summary>
        public List<AffectedListModel> AffectedTargetList
        {
            get
            {
                return this.affectedTargetList;
            }

            set
            {
                this.affectedTargetList = value;
            }
        }
    }
}
