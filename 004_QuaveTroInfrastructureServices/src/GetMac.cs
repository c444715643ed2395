using System.Collections.Generic;
using WelriVan.Infrastructure.Services;

namespace QuaveTro.Infrastructure.Services
{
    /// <summary>
    /// 静态工具类获取MAC地址
    /// </summary>
    public class GetMac
    {
        public static List<string> GetMacList()
        {
            return ComputerMessage.GetMacByIpConfig();
        }
    }
}
