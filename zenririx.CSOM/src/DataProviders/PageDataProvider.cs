/*
 * Adds no members of its own: the single constructor passes the client context to
 * BaseDataProvider, so this class offers only what the base class provides.
 */
using zenririx.CSOM.Core;
using zenririx.CSOM.FieldValueMapper;
using zenririx.CSOM.FieldValueMapper.Interfaces;
using Microsoft.SharePoint.Client;
using System.Linq.Expressions;

namespace zenririx.CSOM.DataProviders
{
    public class PageDataProvider : BaseDataProvider
    {
        public PageDataProvider(ClientContext context) : base(context)
        {
        }
    }
}
