/*
 * Decides whether a date string lies in the past relative to today.
 */
using System;

namespace WelriVan.Infrastructure.Services
{
    public class CountDown
    {
        /// <summary>
        /// 检测日期是否是今天或者今天之前
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool isCountDate(string date)
        {
            if (date == null || date == "")
                return false;
            else
            {
                DateTime dt = DateTime.Parse(date);
                // dt keeps its time of day, so any moment today gives false and yesterday at 23:00
                // gives true; text that DateTime.Parse rejects throws.
                bool flag = DateTime.Now.Date > dt;
                return flag;
            }
        }
    }
}
