namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 软件使用流量
    /// </summary>
    public class programUseFlow
    {
        public int id { get; set; }
        /// <summary>
        /// 软件名称
        /// </summary>
        public string programName { get; set; }

        /// <summary>
        /// 当天上传的流量
        /// </summary>
        public decimal dataExtranetTotal { get; set; }

        /// <summary>
        /// 每日下行流量
        /// </summary>
        public decimal dataInTotal { get; set; }

        /// <summary>
        /// 每日上行流量
        /// </summary>
        public decimal dataOutTotal { get; set; }

        /// <summary>
        /// 当天上传的总流量减去此前的总流程
        /// </summary>
        public decimal dataExtranetTotalFinal { get; set; }

        /// <summary>
        /// 每日下行流量减去此前的总流量
        /// </summary>
        public decimal dataInTotalFinal { get; set; }

        /// <summary>
        /// 每日上行流量减去此前的总上行流量
        /// </summary>
        public decimal dataOutTotalFinal { get; set; }

        /// <summary>
        /// 网速
        /// </summary>
        public decimal internetSpeed { get; set; }

        /// <summary>
        /// 下载类型 0 下行 1 上行
        /// </summary>
        public string types { get; set; }

        /// <summary>
        /// 使用程序日期
        /// </summary>
        public string date { get; set; }

        /// <summary>
        /// 程序打开状态，true为打开，false为关闭
        /// </summary>
        public bool isOpen { get; set; }

        /// <summary>
        /// 是否需要更新 采集之前数据标签置为true，置为false之后整个对象不再上传
        /// </summary>
        public bool isUpdate { get; set; }
    }
}
