using System;
using System.Globalization;

namespace WelriVan.Infrastructure.Utils
{
    /// <summary>
    /// 当天 0 点（本地时间）的 13 位毫秒时间戳
    /// </summary>
    public static class DateTimestampHelper
    {
        public static long GetZeroTimestamp(DateTime time)
        {
            return new DateTimeOffset(time.Date).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// date 为 yyyy-MM-dd
        /// </summary>
        public static long GetZeroTimestamp(string date)
        {
            return GetZeroTimestamp(DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        }
    }
}
