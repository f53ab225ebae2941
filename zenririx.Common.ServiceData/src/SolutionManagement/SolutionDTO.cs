/*
 * Minimal solution reference with a Guid id, a title and a site URL.
 */
using System;

namespace zenririx.Common.ServiceData.SolutionManagement
{
    public class SolutionDTO
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string SiteUrl { get; set; }
    }
}
