/*
 * One field/value pair of a list item, tied to its item and list by id; ToString renders it as
 * "Field: Value".
 */
namespace zenririx.SPApps.Common.CamlQuery.Common
{
    public class LocalListItemValue
    {
        #region Public Instance Properties

        public virtual int ListItemId { get; set; }
        public virtual int ListId { get; set; }
        public string Field { get; set; }

        #endregion
        #region Property Value

        public string Value { get; set; }

        #endregion

        #region Public Instance Methods

        public override string ToString()
        {
            return Field + ": " + Value;
        }

        #endregion
    }
}
