namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 自动升级配置模型
    /// </summary>
    public class UpgradeConfig
    {
        /// <summary>
        /// 远端下发的软件文件ID
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// 软件文件原始名称
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 文件总字节数
        /// </summary>
        public long TotalBytes { get; set; }
    }
}
