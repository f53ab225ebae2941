/*
 * Bundles the inputs for configuring value converters: a client context, evaluated values keyed by
 * string, the list's fields and id, and the converter type.
 */
using Microsoft.SharePoint.Client;
using zenririx.CSOM.Normalizers;
using zenririx.SPApps.Common.ServerExpressions;
using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerActions.Managers
{
    public class SetConvertersConfiguration
    {
        public ClientContext Context { get; set; }
        public Dictionary<string, ExpressionEvaluationResult> ValuesResults { get; set; }
        public List<Field> Fields { get; set; }
        public Guid ListId { get; set; }
        public ConverterTypes ConverterType { get; set; }
    }
}
