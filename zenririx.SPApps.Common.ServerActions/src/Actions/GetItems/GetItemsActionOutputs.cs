/*
 * Result shape passed to SetOutput by GetItemsAction: Items holds one field-value dictionary per
 * item, and HtmlTable holds the rendered table.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GetItems
{
    internal class GetItemsActionOutputs
    {
        #region Public Constructors

        public GetItemsActionOutputs()
        {

        }

        #endregion Public Constructors

        #region Public Properties

        public object[] Items { get; set; }

        public string HtmlTable { get; set; }

        #endregion Public Properties
    }
}
