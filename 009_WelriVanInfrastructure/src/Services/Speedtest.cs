using System.Collections.Generic;
using WelriVan.Infrastructure.Models;

namespace WelriVan.Infrastructure.Services
{
    /// <summary>
    /// 网速与流量：SqlJobs.GetNetSpeed 按天汇总的结果与今日测速标志
    /// </summary>
    public class Speedtest
    {
        public static bool isdebug = false;
        public static List<NetSpeedModel> netSpeedModels = new List<NetSpeedModel>();
        public static bool isTimeGetNetSpeed;
        public static bool isCheckNetSpeed;
        public static bool isGetdataNetSpeed;
    }
}
