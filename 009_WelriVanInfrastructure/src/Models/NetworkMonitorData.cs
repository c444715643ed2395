namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 网络监控数据模型
    /// </summary>
    public class NetworkMonitorData
    {
        /// <summary>
        /// 上行速度
        /// </summary>
        public double UploadSpeed { get; set; }
        /// <summary>
        /// 下行速度
        /// </summary>
        public double DownloadSpeed { get; set; }
        /// <summary>
        /// 总上行数据流量
        /// </summary>
        public double UploadedData { get; set; }
        /// <summary>
        /// 总下行数据流量
        /// </summary>
        public double DownloadedData { get; set; }
        /// <summary>
        /// 当天使用量
        /// </summary>
        public double TadayUsageData { get; set; }
        /// <summary>
        /// 网络使用率
        /// </summary>
        public double NetworkUsage { get; set; }
        /// <summary>
        /// 当前最大传输速度
        /// </summary>
        public double NetworkMaxSpeed { get; set; }
        /// <summary>
        /// 是否连接网络
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// 单个进程消耗的下行字节速度
        /// </summary>
        public long singleProcessTotalBytesReceived { get; set; }
        /// <summary>
        /// 单个进程消耗的上行字节速度
        /// </summary>
        public long singleProcessTotalBytesSent { get; set; }
        /// <summary>
        /// The combined fields are expected to equal received plus sent, but nothing here enforces
        /// it.
        /// </summary>
        public long singleProcessTotalBytes { get; set; }
        public long topAllProcessTotalBytesReceived { get; set; }
        public long topAllProcessTotalBytesSent { get; set; }
        public long topAllProcessTotalBytes { get; set; }

    }
}
