/*
 * Contract for converting a SharePoint field value. PrepareData takes the client context,
 * SetJsonFieldInfo takes JSON field info, Convert gives the result as object, and UpdateNeeded
 * compares new and original converted text.
 */
using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.Normalizers
{
    public interface ISPFieldValueConverter
    {
        object Convert();

        bool PrepareData(ClientContext context);

        void SetJsonFieldInfo(string jsonInfo);

        bool UpdateNeeded(string newValueConverted, string originalValueConverted);
    }
}
