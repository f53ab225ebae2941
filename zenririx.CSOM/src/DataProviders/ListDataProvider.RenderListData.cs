using System.IO;
using Microsoft.SharePoint.Client;

// Member of 015's ListDataProvider that 002's OfficeToPdfConverter calls (written from its caller).
namespace zenririx.CSOM.DataProviders
{
    public partial class ListDataProvider
    {
        /// <summary>
        /// The list's rendered data (RenderListDataAsStream) for the given view and render options,
        /// read at once; the caller owns the stream.
        /// </summary>
        public Stream RenderListDataAsStream(List list, RenderListDataParameters parameters, RenderListDataOverrideParameters overrideParameters)
        {
            var result = list.RenderListDataAsStream(parameters, overrideParameters);
            Context.ExecuteQuery();
            return result.Value;
        }
    }
}
