// Stands in for OfficeDevPnP.Core's ClientObjectExtensions.IsPropertyAvailable<T>(expression)
// (namespace Microsoft.SharePoint.Client), called by 019's site and web property placeholders.
using System;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    public static class ClientObjectPropertyExtensions
    {
        /// <summary>
        /// Whether the property the expression names is loaded (e.g. s => s.ServerRelativeUrl).
        /// </summary>
        public static bool IsPropertyAvailable<T>(this T clientObject, Expression<Func<T, object>> property) where T : ClientObject
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return clientObject.IsPropertyAvailable(((MemberExpression)body).Member.Name);
        }
    }
}
