/*
 * Holds whether a site is available and why; a new instance starts as available with the matching
 * response type.
 */
namespace zenririx.Common.ServiceData.Availability
{
    public class SiteAvailabilityModel
    {
        public SiteAvailabilityModel()
        {
            this.IsAvailible = true;
            this.SiteAvailabilityResponseType = SiteAvailabilityResponseTypes.SiteAvalible;
        }

        public bool IsAvailible { get; set; }

        public SiteAvailabilityResponseTypes SiteAvailabilityResponseType { get; set; }
    }
}
