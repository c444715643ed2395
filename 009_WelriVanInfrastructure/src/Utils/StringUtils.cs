using WelriVan.Infrastructure.Utils;
using System;
using static log4net.Appender.FileAppender;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Taskbar;

namespace WelriVan.Infrastructure.Utils
{
    public class StringUtils
    {
        // SQL执行错误转义
        public static string EscapeSqlString(string input)
        {
            // Only doubles single quotes, for values placed inside '...' literals. A null input
            // throws.
            return input.Replace("'", "''");
        }
    }
}
