using System;
using System.ServiceProcess;
using WelriVan.Infrastructure.Logging;

namespace WelriVan.Infrastructure.Services
{
    /// <summary>
    /// USB 管控：216 指令把 MGusb 服务的 IsUse 置 1 后由 usb() 启动 MGusb 服务；置 0 时 openUSB 为 false
    /// </summary>
    public class BlueTooth
    {
        public static bool openUSB;

        /// <summary>
        /// MGusb 服务最近一次查到的状态（未查询或查询失败为 null）
        /// </summary>
        public static string USBstart;

        public void usb()
        {
            try
            {
                using (var service = new ServiceController("MGusb"))
                {
                    if (service.Status == ServiceControllerStatus.Stopped) service.Start();
                    USBstart = service.Status.ToString();
                }
            }
            catch (Exception ex)
            {
                USBstart = null;
                AppLog.Error("启动 MGusb 服务失败", ex, "[USB管控]");
            }
        }
    }
}
