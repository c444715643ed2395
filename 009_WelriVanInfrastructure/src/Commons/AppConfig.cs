using System.Diagnostics;

namespace WelriVan.Infrastructure.Commons
{
    public static class AppConfig
    {
        /// <summary>
        /// 开发模式：有调试器附加时为真，此时日志只写到 Debug 输出窗口，不走 log4net
        /// </summary>
        public static bool IsDevMode => Debugger.IsAttached;
    }
}
