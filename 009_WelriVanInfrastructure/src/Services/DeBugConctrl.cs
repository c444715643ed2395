using WelriVan.Infrastructure.Services.GetPost;
using WelriVan.Infrastructure.Services.WebSocket;
using System.Collections.Generic;

namespace WelriVan.Infrastructure.Services
{
    public class DeBugConctrl
    {
        private static List<int> deBugs = new List<int>()
        {
            1,2,3,4,5,6,7,8,9,10,11,12,13,14
        };
        private static List<int> disables = new List<int>()
        {

        };

        public static bool JobDoCommands_disables = false;

        public static void SetDebug()
        {
            if (deBugs.Contains(1))
            {
                WebSocketClient.isdebug = true;
            }
            if (deBugs.Contains(6))
            {
                Speedtest.isdebug = true;
            }
            if (deBugs.Contains(7))
            {
                UrlManage.isdebug = true;
                WebsiteCount.isdebug = true;
            }
            if (deBugs.Contains(12))
            {
                programUse.isdebug = false;
            }
            if (deBugs.Contains(14))
            {
                RemoteControl.isdebug = true;
            }
            if (deBugs.Contains(9))
            {
                GetFromServer.isdebug = true;
                PostToServer.isdebug = true;
            }
           
        }
        public static void SetDisables()
        {
            if (disables.Contains(3))
            {
                JobDoCommands_disables = true;
            }
        }

    }
}
