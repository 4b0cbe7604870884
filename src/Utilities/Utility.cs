using System;
using System.Globalization;

namespace Encore.Utilities
{
    /// <summary>
    /// Time zone and text helpers.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Converts a local time at the given offset in hours to UTC: midnight on the 3rd at offset
        /// -5 is 05:00 UTC on the 3rd.
        /// </summary>
        public static DateTime ToUTCTime(this DateTime localTime, double offsetHours)
        {
            return DateTime.SpecifyKind(localTime.AddHours(-offsetHours), DateTimeKind.Utc);
        }

        /// <summary>
        /// Converts a UTC time to the local time at the given offset in hours.
        /// </summary>
        public static DateTime ToLocalTime(DateTime utcTime, double offsetHours)
        {
            return DateTime.SpecifyKind(utcTime.AddHours(offsetHours), DateTimeKind.Unspecified);
        }

        /// <summary>
        /// True when the text reads as an Int32 in the invariant culture.
        /// </summary>
        public static bool IsNumeric(string text)
        {
            int number;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
        }
    }
}
