/*
 * Builds HQL range conditions from optional text bounds and joins conditions with "and". An empty
 * bound leaves that side out. For example, Make("x.Date", "1402/01/01", "") gives "x.Date >=
 * '1402/01/01'".
 */
using System;

namespace Solvorio.Common
{
    /// <summary>
    /// Builds HQL condition text; an empty part is left out.
    /// </summary>
    public static class Condition
    {
        public static string Merge(string xCondition1, string xCondition2)
        {
            if (xCondition2.Empty()) return xCondition1;
            if (xCondition1.Empty()) return xCondition2;
            // Parts are joined without parentheses.
            return xCondition1 + " and " + xCondition2;
        }

        /// <summary>
        /// A text range: field between from and to, either bound may be empty.
        /// </summary>
        public static string Make(string xField, string xFrom, string xTo)
        {
            return Range(xField, Quote(xFrom), Quote(xTo));
        }

        public static string MakeNumeric(string xField, string xFrom, string xTo)
        {
            return Range(xField, Number(xFrom), Number(xTo));
        }

        static string Range(string xField, string xFrom, string xTo)
        {
            // A null from Quote or Number means that side has no bound; with no bound on either
            // side the result is "".
            string result = xFrom == null ? "" : xField + " >= " + xFrom;
            return Merge(result, xTo == null ? "" : xField + " <= " + xTo);
        }

        static string Quote(string xValue)
        {
            // Single quotes are doubled, so O'Neil becomes 'O''Neil'.
            return xValue.Empty() ? null : "'" + xValue.Replace("'", "''") + "'";
        }

        static string Number(string xValue)
        {
            double d;
            // A zero or non-numeric bound is dropped, so MakeNumeric("x.W", "0", "5") gives "x.W
            // <= 5".
            if (xValue.Empty() || !double.TryParse(xValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d) || d == 0) return null;
            return d.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
