using System.Collections.Generic;
using WelriVan.Infrastructure.Models;

namespace WelriVan.Infrastructure.Services
{
    /// <summary>
    /// 软件使用流量
    /// </summary>
    public class programUse
    {
        public static bool isdebug = false;
        public static List<programUseFlow> programUseFlows = new List<programUseFlow>();
    }
}
