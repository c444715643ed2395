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

        /// <summary>
        /// The value at the start of a header parameter's text: up to its closing quote when it is
        /// quoted, else up to the next ';': both <c>"a.txt"; size=3</c> and <c>a.txt; size=3</c> give a.txt.
        /// </summary>
        public static string HeaderParameterValue(string text)
        {
            text = text.Trim();
            return text.StartsWith("\"") ? text.Substring(1).Split('"')[0] : text.Split(';')[0].Trim();
        }
    }
}
