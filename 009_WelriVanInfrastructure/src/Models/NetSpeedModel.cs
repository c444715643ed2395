namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 流量统计模型
    /// </summary>
    public class NetSpeedModel
    {
        /// <summary>
        /// id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// timenow is a string, so its format is set by whoever fills it.
        /// </summary>
        public string timenow { get; set; }

        /// <summary>
        /// 发送速度
        /// </summary>
        public decimal UpSpeed { get; set; }

        /// <summary>
        /// 接收速度
        /// </summary>
        public decimal DownSpeed { get; set; }

        /// <summary>
        /// 每日总流量
        /// </summary>
        public decimal dataInTotal { get; set; }

        /// <summary>
        /// 每日总流量
        /// </summary>
        public decimal dataOutTotal { get; set; }

        /// <summary>
        /// 是否需要更新上传速度
        /// </summary>
        public bool isUpdate { get; set; }

    }
}
