/*
 * Converts between Shamsi dates written as "yyyy/mm/dd" text and DateTime values through
 * PersianCalendar. Every text input is split by SplitDate, and every text output is built by
 * Format, so results are always zero-padded.
 */
using System;
using System.Globalization;

namespace Solvorio.Common
{
    /// <summary>
    /// Shamsi (Persian calendar) dates as "yyyy/mm/dd" text and their Miladi (Gregorian) DateTime.
    /// </summary>
    public static class BehDateTime
    {
        private static readonly PersianCalendar persian = new PersianCalendar();

        /// <summary>
        /// Reads "yyyy/mm/dd" with an optional " hh:mm[:ss]" time.
        /// </summary>
        public static DateTime S2MDateTime(string xDate)
        {
            string[] parts = xDate.Trim().Split(' ');
            int[] d = SplitDate(parts[0]);
            // An impossible month or day, such as month 13, makes PersianCalendar throw
            // ArgumentOutOfRangeException.
            DateTime result = persian.ToDateTime(d[0], d[1], d[2], 0, 0, 0, 0);
            // The last space-separated part is read as the time, so "1402/01/05 08:30" adds 8
            // hours 30 minutes. An extra space before the time still works.
            if (parts.Length > 1) result = result.Add(TimeSpan.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture));
            return result;
        }

        public static DateTime S2M(string xDate)
        {
            return S2MDateTime(xDate);
        }

        public static string ShamsiToday()
        {
            return M2S(DateTime.Now);
        }

        /// <summary>
        /// Pads a date such as "1402/1/5" to "1402/01/05"; other text is returned as it is.
        /// </summary>
        public static string CorrectDate(string xDate, string xArg = null)
        {
            if (xDate.Empty()) return xDate;
            try
            {
                // SplitDate cuts the day at a space, so "1402/1/5 10:00" becomes "1402/01/05". No
                // range check is made: "1402/13/40" is only padded.
                int[] d = SplitDate(xDate.Trim());
                return Format(d[0], d[1], d[2]);
            }
            catch (FormatException)
            {
                // Both SplitDate's wrong part count and a non-numeric part from int.Parse raise
                // FormatException, so text such as "abc" comes back unchanged.
                return xDate;
            }
        }

        public static string M2S(int xYear, int xMonth, int xDay, string xArg = null)
        {
            return M2S(new DateTime(xYear, xMonth, xDay), xArg);
        }

        public static string M2S(DateTime xDate, string xArg = null)
        {
            return Format(persian.GetYear(xDate), persian.GetMonth(xDate), persian.GetDayOfMonth(xDate));
        }

        /// <summary>
        /// Converts a Miladi date written as "yyyy/mm/dd".
        /// </summary>
        public static string M2S(string xDate)
        {
            // The input is read as a Miladi date and any time part is dropped. For example,
            // "2023/03/21" goes through new DateTime and then PersianCalendar.
            int[] d = SplitDate(xDate.Trim().Split(' ')[0]);
            return M2S(d[0], d[1], d[2]);
        }

        public static string M2SDateTime(DateTime xDate)
        {
            return M2S(xDate) + " " + Time(xDate);
        }

        public static string Time(DateTime xDate)
        {
            // The invariant culture keeps a 24-hour "08:30" form whatever the current culture is.
            // Seconds are dropped.
            return xDate.ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        public static string getFirstDayOfYear(string xDate)
        {
            return Format(SplitDate(xDate)[0], 1, 1);
        }

        public static string getLastDayOfYear(string xDate)
        {
            int year = SplitDate(xDate)[0];
            // The last month has 30 days in a leap year and 29 otherwise, so the result is either
            // year/12/30 or year/12/29.
            return Format(year, 12, persian.GetDaysInMonth(year, 12));
        }

        public static string getFirstDayOfNextYear(string xDate)
        {
            return Format(SplitDate(xDate)[0] + 1, 1, 1);
        }

        public static string GetNextDay(string xDate)
        {
            // Only an exact "" gives today rather than a next day. Whitespace-only text fails in
            // SplitDate.
            if (xDate == "") return ShamsiToday();
            // .Date drops the time before adding a day, so the result is always a plain date.
            return M2S(S2MDateTime(xDate).Date.AddDays(1));
        }

        static int[] SplitDate(string xDate)
        {
            // Either '/' or '-' separates the parts, so "1402-1-5" is accepted.
            string[] p = xDate.Split('/', '-');
            if (p.Length != 3) throw new FormatException("تاريخ نامعتبر است: " + xDate);
            return new int[] { int.Parse(p[0]), int.Parse(p[1]), int.Parse(p[2].Split(' ')[0]) };
        }

        static string Format(int xYear, int xMonth, int xDay)
        {
            return xYear.ToString("0000") + "/" + xMonth.ToString("00") + "/" + xDay.ToString("00");
        }
    }
}
