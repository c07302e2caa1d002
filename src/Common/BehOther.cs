using System;

namespace Solvorio.Common
{
    public static class BehOther
    {
        public static bool Empty(this string xValue)
        {
            return xValue == null || xValue.Trim().Length == 0;
        }

        /// <summary>
        /// Rounds a percentage to two decimals.
        /// </summary>
        public static double ToPecentage(double xValue)
        {
            return Math.Round(xValue, 2);
        }

        /// <summary>
        /// The numeric value of a text, 0 when it is empty or not a number.
        /// </summary>
        public static object Val(string xValue)
        {
            double result;
            return double.TryParse(xValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : 0;
        }
    }
}
