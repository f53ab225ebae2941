/*
 * Internal list of length units that a measured value may carry, with Unknown as the default of 0.
 */
namespace HtmlToOpenXml
{
    internal enum UnitMetric
    {
        Unknown,

        Percent,

        Inch,

        Centimeter,

        Millimeter,

        EM,

        Ex,

        Point,

        Pica,

        Pixel,

        /// <summary>
        /// 1pixel = 9525 emus
        /// </summary>
        Emus,

        Auto,
    }
}
