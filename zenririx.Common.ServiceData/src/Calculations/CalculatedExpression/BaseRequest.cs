/*
 * Abstract base for calculated-expression requests, carrying the tenant, web URL and solution that
 * derived requests inherit.
 */
using zenririx.SPApps.Common.Enums.FunctionsPlaceholder;
using System;
using System.Net.Http;

namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public abstract class BaseRequest
    {
        protected BaseRequest()
        {
        }

        public Guid TenantId { get; set; }
        public string WebUrl { get; set; }
        public Guid SolutionId { get; set; }
    }
}
