/*
 * Integer codes for the calculation kinds total, count, min, max and average, numbered 1 to 5.
 */
namespace zenririx.SPNotifications.Common
{
    public class CalculationActionType
    {
        public const int TotalCalculation = 1;
        public const int CountCalculation = 2;
        public const int MinCalculation = 3;
        public const int MaxCalculation = 4;
        public const int AverageCalculation = 5;
    }
}
