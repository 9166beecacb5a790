/*
 * Formats nullable timestamps for display and computes ages in whole years.
 */
namespace TordeNia.Widget.Common
{
    using System;

    public static class TimeExtensions
    {
        public static string GetLocalDateTimeString(this DateTime? dateTime)
        {
            if (!dateTime.HasValue)
            {
                return "Unknown";
            }

            const string format = "dd/MM/yyyy HH:mm";
            var dt = dateTime.Value;
            // ToLocalTime treats a value of Unspecified kind as UTC.
            return dt.ToLocalTime().ToString(format);
        }

        /// <summary>
        /// Example: for a date of 15 March 2000, an atDate of 14 March 2024 gives 24 − 1 = 23, and
        /// 15 March 2024 gives 24.
        /// </summary>
        public static int GetAgeAt(this DateTime objectDate, DateTime atDate)
        {
            var age = atDate.Year - objectDate.Year;
            if (IsAgedDateLaterInTheYear(objectDate, atDate))
            {
                age--;
            }
            return age;
        }

        private static bool IsAgedDateLaterInTheYear(DateTime objectDate, DateTime atDate)
        {
            // The year is not yet complete if the anniversary month is later, or if it is the same
            // month with a later day.
            return objectDate.Month > atDate.Month
                    || (objectDate.Month == atDate.Month
                        && (objectDate.Day > atDate.Day));
        }
    }
}
