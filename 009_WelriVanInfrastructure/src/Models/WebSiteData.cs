using WelriVan.Infrastructure.Services;
using System.Collections.Generic;

namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// Static caches that start as null until assigned, so callers must check before use.
    /// </summary>
    public class WebSiteData
    {
        /// <summary>
        /// 全局静态白名单缓存集合
        /// </summary>
        public static List<string> WhiteList;

        /// <summary>
        /// 全局静态黑名单缓存集合
        /// </summary>
        public static List<string> BlackList;

        /// <summary>
        /// 浏览器网站访问次数统计字典
        /// Key: 网站主域名
        /// Value: 累计访问次数
        /// </summary>
        public static Dictionary<string, int> wangZhanCishu;
    }
}
