using System.Collections.Generic;

namespace WelriVan.Infrastructure.Services
{
    /// <summary>
    /// 网址访问统计：SqlJobs.GetEdgeWebsiteVisitLog 读出的最近一天访问次数前十
    /// </summary>
    public class WebsiteCount
    {
        public static bool isdebug = false;
        public static long dateTimestamplast;
        public static string datelast;
        public static List<WebsiteItem> edgesql = new List<WebsiteItem>();
    }
}
