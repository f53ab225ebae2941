namespace zenririx.SPApps.Common.ServerActions.Actions.GenerateDocument.DocumentGenerator
{

    /// <summary>
    /// A viewmodel for Caml/Static Query
    /// </summary>
    public class CamlModel
    {

        #region Constructor
        /// <summary>
        /// Empty Constructor
        /// </summary>
        public CamlModel()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get and Set Caml Query
        /// </summary>
        public string Query { get; set; }
        /// <summary>
        /// Get and Set a ViewXml
        /// </summary>
        public string ViewXml { get; set; }
        #endregion



    }
}
