/*
 * Converts inches to millimetres at exactly 25.4 mm per inch.
 */
namespace VeltaDex.Global
{
    public static class MathUtils
    {
        public static double InchesToMillimeters(double inches)
        {
            return inches * 25.4;
        }
    }
}
