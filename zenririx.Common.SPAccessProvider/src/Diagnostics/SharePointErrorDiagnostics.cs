/*
 * Walks an exception and its nested inner exceptions, outermost first, yielding each one's full
 * runtime type name lazily for SharePoint error diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;

namespace zenririx.Common.SPAccessProvider.Diagnostics
{
    public static partial class SharePointErrorDiagnostics
    {
        private static IEnumerable<string> EnumerateExceptionChain(Exception exception)
        {
            // A null exception yields an empty sequence, and the chain ends at the first null
            // InnerException.
            for (var current = exception; current != null; current = current.InnerException)
            {
                yield return current.GetType().FullName;
            }
        }
    }
}
