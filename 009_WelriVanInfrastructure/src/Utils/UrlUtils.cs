/*
 * Reduces an http or https address to its bare host name by stripping the scheme, leading slashes,
 * and everything from the first '/', '?', '#' or ':' onward.
 */
using System;

namespace WelriVan.Infrastructure.Utils
{
    public class UrlUtils
    {
        // 提取不含协议、路径和参数的主机名
        public static string GetPureHost(string url)
        {
            // 去掉协议前缀
            if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = url.Substring(8);
            else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                url = url.Substring(7);

            // 去掉开头的斜杠
            while (url.StartsWith("/"))
                url = url.Substring(1);

            // 截断路径、参数等部分
            int index = url.IndexOfAny(new[] { '/', '?', '#', ':' });
            if (index >= 0)
                url = url.Substring(0, index);

            return url;
        }
    }
}
