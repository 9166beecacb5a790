/*
 * Formats a TimeSpan's hours and minutes as a 12-hour clock string such as 1:05 pm. Days, seconds
 * and milliseconds are ignored.
 */
using System;

namespace TordeNia.Widget.Common
{
    public static class TimeSpanExtensions
    {
        public static string ConvertTimeSpanToAMPMFormat(this TimeSpan timeSpan)
        {
            // These two exact values are rejected with ArgumentException before any formatting.
            if(timeSpan.Equals(TimeSpan.Zero) || timeSpan.Equals(new TimeSpan(23, 59, 59, 999)))
            {
                throw new ArgumentException();
            }

            int timeConversion;
            string conversionLetters;

            // Hour 12 stays 12 pm and hour 0 becomes 12 am. Hours above 12 drop by 12, so 13:30
            // gives 1:30 pm, and 9:05 stays 9:05 am.
            if (timeSpan.Hours == 12)
            {
                timeConversion = timeSpan.Hours;
                conversionLetters = "pm";
            }
            else if (timeSpan.Hours == 0)
            {
                timeConversion = 12;
                conversionLetters = "am";
            }
            else if (timeSpan.Hours > 12)
            {
                timeConversion = timeSpan.Hours - 12;
                conversionLetters = "pm";
            }
            else
            {
                timeConversion = timeSpan.Hours;
                conversionLetters = "am";
            }

            // Minutes are padded to two digits but hours are not, so the output is 9:05 am, not
            // 09:05 am.
            var timeString = $"{timeConversion}:{timeSpan.Minutes:00} {conversionLetters}";

            return timeString;
        }
    }
}
