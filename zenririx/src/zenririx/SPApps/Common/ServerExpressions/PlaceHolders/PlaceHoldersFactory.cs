/*
 * Accepts every placeholder string and wraps it unchanged as the Key of a new base
 * PlaceHolderContext.
 */
namespace zenririx.SPApps.Common.ServerExpressions.PlaceHolders
{
  public class PlaceHoldersFactory: IPlaceHoldersFactory
    {
        public PlaceHoldersFactory() { }

        public bool CanCreatePlaceHolder(string placeholder)
        {
            return true;
        }

        public PlaceHolderContext CreatePlaceHolder(string placeholder)
        {
            return new PlaceHolderContext(placeholder);
        }
    }
}
