/*
 * Performs tolerance checks with fixed absolute bounds: a value or difference counts as zero only
 * when it is strictly below 1e-7 for float or 1e-10 for double, whatever the numbers' magnitude.
 */
namespace Ozeki
{
    public class XM
    {
        public static bool IsZero(float f)
        {
            return System.Math.Abs(f) < 1e-07f;
        }
        public static bool IsZero(double d)
        {
            return System.Math.Abs(d) < 1e-10;
        }
        public static bool IsEqual(float a, float b)
        {
            return System.Math.Abs(a - b) < 1e-07f;
        }
        public static bool IsEqual(double a, double b)
        {
            return System.Math.Abs(a - b) < 1e-10;
        }
    }
}
