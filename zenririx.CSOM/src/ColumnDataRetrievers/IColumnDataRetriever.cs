/*
 * Contract for column data: PrepareData takes a client context and reports success as a bool, and
 * GetColumnInfo returns text.
 */
using Microsoft.SharePoint.Client;

namespace zenririx.CSOM.ColumnDataRetrievers
{
    public interface IColumnDataRetriever
    {
        bool PrepareData(ClientContext context);

        string GetColumnInfo();
    }
}
