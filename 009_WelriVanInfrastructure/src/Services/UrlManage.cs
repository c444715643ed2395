using System.Collections.Generic;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Services.Queen;

namespace WelriVan.Infrastructure.Services
{
    /// <summary>
    /// 网站黑白名单：SqlJobs.GetNetUrllist 从 NetUrllist 表读出的 hosts 行与黑、白名单
    /// </summary>
    public class UrlManage
    {
        public static bool isdebug = false;
        public static bool isReadData;
        public static List<string> newlists = new List<string>();
        public static List<string> blackweblists = new List<string>();
        public static List<string> whiteweblists = new List<string>();

        /// <summary>
        /// 清空 NetUrllist 表；与随后入队的名单写入同走 GlobalQueue2，按顺序先清后写
        /// </summary>
        public static void ClearNetUrllist()
        {
            GlobalQueue2.Enqueue(new MyQueueLink2 { sql = "NetUrllist", sqljobnumber = "ClearTable" });
        }
    }
}
