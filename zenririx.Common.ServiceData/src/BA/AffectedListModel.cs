/*
 * Describes one list touched by a configuration: its URL, a description and the names of the
 * fields involved. AffectedModel uses it for the source list and each target list.
 */
namespace zenririx.Common.ServiceData.BA
{
    using System.Collections.Generic;

    public class AffectedListModel
    {
        string description;
        /// <summary>
        /// Null until assigned; the setter stores the caller's list itself, so later changes by the
        /// caller show through here.
        /// </summary>
        List<string> fields;
        string listUrl;

        public AffectedListModel()
        {

        }



        public string Description
        {
            get
            {
                return this.description ;
            }

            set
            {
                this.description = value;
            }
        }

        public List<string> Fields
        {
            get
            {
                return this.fields ;
            }

            set
            {
                this.fields = value;
            }
        }

        public string ListUrl
        {
            get
            {
                return this.listUrl;
            }

            set
            {
                this.listUrl = value;
            }
        }
    }
}
