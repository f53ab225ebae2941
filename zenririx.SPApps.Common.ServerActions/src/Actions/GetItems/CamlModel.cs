/*
 * Input to CAMLProvider holding the raw CAML query string, null until set.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.GetItems
{
    public class CamlModel
    {
        private string query = null;
        public CamlModel() { }
        public string Query { 
            get => query; 
            set => query = value; 
        }
    }
}
