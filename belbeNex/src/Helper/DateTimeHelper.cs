/*
 * Turns DateTime values into whole seconds since the Unix epoch as a uint; the first method
 * subtracts the value as given, and the second converts it to UTC first.
 */
using System;

namespace belbeNex.Helper
{
    public static class DateTimeHelper
    {
        public static uint DateTimeToTimeStamp(DateTime date)
        {
            return (uint)(date - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public static uint LocalDateTimeToUTCTimeStamp(DateTime date)
        {
            date = date.ToUniversalTime();
            return (uint)(date - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
