namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// Per-software daily usage. The duration is in seconds.
    /// </summary>
    public class SoftUseData
    {
        public int id { get; set; }

        /// <summary>
        /// 软件名称
        /// </summary>
        public string softName { get; set; }

        /// <summary>
        /// 软件使用时长 单位s
        /// </summary>
        public long softUseDuration { get; set; }
        
        /// <summary>
        /// 总体使用次数
        /// </summary>
        public int softUseCount { get; set; }

        /// <summary>
        /// 使用软件日期
        /// </summary>
        public string date { get; set; }

        public string types { get; set; }

        /// <summary>
        /// 程序打开状态，true为打开，false为关闭
        /// </summary>
        public bool isOpen { get; set; }

        /// <summary>
        /// isUpdata is a string flag, unlike isOpen, which is a bool.
        /// </summary>
        public string isUpdata { get; set; }
    }
}
