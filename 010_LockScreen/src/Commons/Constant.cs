using System.IO;
using LockScreen.Helpers;

namespace LockScreen.Commons
{
    public class Constant
    {

        /// <summary>
        /// Same path that the report service builds inline.
        /// </summary>
        public const string UnLookApi = "/api/v1/bizEquipmentControlLog";
        public const string BaseDownloadDir = @"C:\MG\PCJK\fileStorage\runtime";
        public const string PcjkDataDir = @"C:\MG\PCJK\Data";

        public static string BaseDomain => EndpointConfig.BaseDomain;
        public static string ApiBaseUrl => $"https://{BaseDomain}/prod-api/";
        /// <summary>
        /// 主数据库文件路径
        /// </summary>
        public static readonly string MainDbFilePath = Path.Combine(PcjkDataDir, "QuaveTroGuanLi.db");

        /// <summary>
        /// 主数据库连接字符串
        /// </summary>
        public static readonly string MainDbConnectionString = $"Data Source={MainDbFilePath};";
    }
}
