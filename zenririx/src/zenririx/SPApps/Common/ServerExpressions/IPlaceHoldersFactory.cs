/*
 * Contract for building placeholder contexts from keys; callers check CanCreatePlaceHolder before
 * calling CreatePlaceHolder.
 */
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;

namespace zenririx.SPApps.Common.ServerExpressions
{
    public interface IPlaceHoldersFactory
    {
        bool CanCreatePlaceHolder(string placeholder);

        PlaceHolderContext CreatePlaceHolder(string placeholder);
    }
}
