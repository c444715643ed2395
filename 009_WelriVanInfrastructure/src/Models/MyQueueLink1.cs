using WelriVan.Infrastructure.Services;

namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 用于SqlCmd
    /// </summary>
    public class MyQueueLink1
    {
        /// <summary>
        /// A static flag shared by every queue item, gating whether the next item may be processed.
        /// </summary>
        public static bool IsNextOne = true;
        /// <summary>
        /// ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 命令
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 消息体
        /// </summary>
        public string msg { get; set; }

        /// <summary>
        /// 发送端
        /// </summary>
        public string sendId { get; set; }
        /// <summary>
        /// 接收端，默认客户端接收到数据以后接收端赋值为本机
        /// </summary>
        public string receiveId { get; set; }
    }
}
