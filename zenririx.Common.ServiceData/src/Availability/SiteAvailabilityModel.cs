namespace zenririx.Common.ServiceData.Availability
{
    public class SiteAvailabilityModel
    {
        /// <summary>
        /// A new model reports the site as available. Both fields must be set to report an outage.
        /// </summary>
        public SiteAvailabilityModel()
        {
            IsAvailible = true;
            SiteAvailabilityResponseType = SiteAvailabilityResponseTypes.SiteAvalible;
        }

        /// <summary>
        /// Is the target web site available.
        /// </summary>
        public bool IsAvailible { get; set; }

        /// <summary>
        /// The response type.
        /// </summary>
        public SiteAvailabilityResponseTypes SiteAvailabilityResponseType { get; set; }
    }
}
