/*
 * Converts between Unix seconds and local DateTime values, dropping any sub-second part on the way
 * to seconds.
 */
using System;

namespace A1207AndroidApp.Utils
{
    public static class DateTimeHelper
    {
        public static DateTime TimestampToDatetime(long timestamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(timestamp).DateTime.ToLocalTime();
        }

        public static long DatetimeToTimestamp(DateTime datetime)
        {
            return new DateTimeOffset(datetime.ToLocalTime()).ToUnixTimeSeconds();
        }
    }
}
