/*
 * Converts a DateTime to Indian Standard Time text by adding a fixed five hours thirty minutes and
 * then formatting with a pattern that differs per method. Every method repeats the same shift and
 * ignores the value's Kind, so a local or unspecified input is shifted as if it were UTC.
 * Formatting goes through DateTime.ToString(string), so month names, weekday names and the AM/PM
 * marker come from the current culture.
 */
using System;

namespace EvmeLio.DateTimeFunctions
{
    public static class DateFunction
    {
        public static string ConvertUtcToIstStandardFormatWithTime(DateTime dtInputDate)
        {
            DateTime dtIndianStandard;
            // The offset is added in two steps, so an input at 20:00 becomes 01:30 on the next
            // day.
            dtIndianStandard = dtInputDate.AddHours(05);
            dtIndianStandard = dtIndianStandard.AddMinutes(30);
            // hh is the 12-hour clock and tt the AM/PM marker, so a shifted time of 13:05 prints
            // as 01:05 PM.
            return dtIndianStandard.ToString("dd-MM-yyyy hh:mm tt");
        }

        public static string ConvertUtcToIstStandardFormatWithoutTime(DateTime dtInputDate)
        {
            DateTime dtIndianStandard;
            dtIndianStandard = dtInputDate.AddHours(05);
            dtIndianStandard = dtIndianStandard.AddMinutes(30);
            return dtIndianStandard.ToString("dd-MM-yyyy");
        }

        public static string ConvertUtcToIstStandardFormatMonthWithTime(DateTime dtInputDate)
        {
            DateTime dtIndianStandard;
            dtIndianStandard = dtInputDate.AddHours(05);
            dtIndianStandard = dtIndianStandard.AddMinutes(30);
            return dtIndianStandard.ToString("dd MMM yyyy hh:mm tt");
        }

        public static string ConvertUtcToIstStandardFormatMonthWithoutTime(DateTime dtInputDate)
        {
            DateTime dtIndianStandard;
            dtIndianStandard = dtInputDate.AddHours(05);
            dtIndianStandard = dtIndianStandard.AddMinutes(30);
            return dtIndianStandard.ToString("dd MMM yyyy");
        }

        public static string ConvertUtcToIstStandardFormatDayMonthWithTime(DateTime dtInputDate)
        {
            DateTime dtIndianStandard;
            dtIndianStandard = dtInputDate.AddHours(05);
            dtIndianStandard = dtIndianStandard.AddMinutes(30);
            // dddd writes the full weekday name and MMM the abbreviated month name.
            return dtIndianStandard.ToString("dddd, dd MMM yyyy hh:mm tt");
        }

        public static string ConvertUtcToIstStandardFormatDayMonthWithoutTime(DateTime dtInputDate)
        {
            DateTime dtIndianStandard;
            dtIndianStandard = dtInputDate.AddHours(05);
            dtIndianStandard = dtIndianStandard.AddMinutes(30);
            return dtIndianStandard.ToString("dddd, dd MMM yyyy");
        }

        public static string ConvertUtcToIstWithFormat(DateTime dtInputDate, string Format)
        {
            DateTime dtIndianStandard;
            dtIndianStandard = dtInputDate.AddHours(05);
            dtIndianStandard = dtIndianStandard.AddMinutes(30);
            // A null or empty Format falls back to the general G pattern, and an invalid one
            // throws FormatException.
            return dtIndianStandard.ToString(Format);
        }
    }
}
