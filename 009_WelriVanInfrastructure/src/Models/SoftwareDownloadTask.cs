namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 软件下载任务模型
    /// </summary>
    public class SoftwareDownloadRecord
    {
        /// <summary>
        /// 软件文件ID
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// 软件文件原始名称（如各种带白名单的 exe/msi）
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 文件总字节数
        /// </summary>
        public long TotalBytes { get; set; }

        /// <summary>
        /// 是否已下载完毕
        /// </summary>
        public bool IsFinished { get; set; }

        /// <summary>
        /// 是否正在锁定穿透上行等待命令的等待状态
        /// </summary>
        public bool IsPenetrationPending { get; set; }
    }

    /// <summary>
    /// 下载结果
    /// </summary>
    public class DownloadResult
    {
        public bool IsSuccess { get; set; }
        public string LocalFilePath { get; set; }
        public string ErrorMessage { get; set; }
    }
}
