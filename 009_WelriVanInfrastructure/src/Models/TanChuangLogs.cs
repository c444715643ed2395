namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// Pop-up interception count per app for one day.
    /// </summary>
    public class TanChuangLogs
    {
        /// <summary>
        /// 弹窗Id
        /// </summary>
        public int TanchuangId { get; set; }
        /// <summary>
        /// 拦截次数
        /// </summary>
        public int InterceptCount { get; set; }
        /// <summary>
        /// 软件名字
        /// </summary>
        public string AppName { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public string date { get; set; }
    }
}
