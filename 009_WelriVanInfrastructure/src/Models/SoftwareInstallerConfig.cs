using System;
using System.Collections.Generic;

namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 软件安装服务配置模型
    /// </summary>
    public class SoftwareInstallerConfig
    {
        /// <summary>
        /// API 基础地址
        /// </summary>
        public string ApiBaseUrl { get; set; }

        /// <summary>
        /// 任务下载接口路由
        /// </summary>
        public string DownloadApiRoute { get; set; }

        /// <summary>
        /// 本地软件下载存储目录
        /// </summary>
        public string SoftwareDownloadDir { get; set; }

        /// <summary>
        /// 本地状态与进度持久化存储目录
        /// </summary>
        public string StateSaveDir { get; set; }

        /// <summary>
        /// 需要屏蔽的软件名称关键字黑名单
        /// </summary>
        public List<string> BlacklistKeywords { get; set; }

        /// <summary>
        /// 外部日志委托回调 (可选，用于等待由宿主程序统一收口日志)
        /// </summary>
        public Action<string> LogAction { get; set; }
    }

    /// <summary>
    /// 安装记录模型 (对应 JSON 解析数据)
    /// </summary>
    public class SoftwareInstallRecord
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty("programFileId")]
        public string ProgramFileId { get; set; }

        [Newtonsoft.Json.JsonProperty("programId")]
        public string ProgramId { get; set; }

        [Newtonsoft.Json.JsonProperty("programName")]
        public string ProgramName { get; set; }
    }
}
