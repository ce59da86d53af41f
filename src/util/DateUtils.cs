/*
 * Converts between Unix-epoch timestamps and DateTime values and formats dates as text. Timestamps
 * are measured from the epoch in UTC and rendered in the machine's local time. SimpleFormat and
 * FormatDate(DateTime) format whatever DateTime they are given.
 */
using System;

namespace weltator.util
{
    public class DateUtils
    {
        public static long getTimeStamp() //获取毫秒级的时间戳
        {
            // Convert.ToInt64 rounds the fractional milliseconds to the nearest whole value
            // instead of truncating them.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
        }

        public static long getTimeStampSeconds()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }


        public static DateTime FormatDate(string timeStamp, bool isSeconds = false)
        {
            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The zeros convert the value to 100 ns ticks: seconds ×10^7, milliseconds ×10^4. "1"
            // with isSeconds gives 10,000,000 ticks, one second after the epoch, in local time at
            // that moment. Non-numeric input throws.
            long lTime = long.Parse(timeStamp + (isSeconds ? "0000000" : "0000"));
            return time.Add(new TimeSpan(lTime)).ToLocalTime();
        }

        /// <summary>
        /// Returns the current local time as yyyy-MM-dd HH:mm:ss. It is built from the rounded
        /// whole-second timestamp, so the sub-second part is dropped.
        /// </summary>
        public static string GetCurFormatDate()
        {
            DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long lTime = long.Parse(getTimeStampSeconds() + "0000000");
            return time.Add(new TimeSpan(lTime)).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string SimpleFormat(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd");
        }

        public static string GetCurDate()
        {
            // Uses local time directly, not a timestamp.
            return DateTime.Now.ToString("yyyy-MM-dd");
        }

        public static string FormatDate(DateTime dt, string format = "yyyy-MM-dd")
        {
            return dt.ToString(format);
        }
    }
}
