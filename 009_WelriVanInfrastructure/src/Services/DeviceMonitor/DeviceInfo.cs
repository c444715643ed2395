using System.Management;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Utils;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Commons;

namespace WelriVan.Infrastructure.Services.DeviceMonitor
{
    /// <summary>
    /// 设备静态与动态信息数据结构
    /// </summary>
    public class StaticDeviceInfo
    {
        /// <summary>
        /// Static hardware description. Fields that could not be read keep "N/A" rather than null.
        /// </summary>
        public string CpuModel { get; set; } = "N/A";
        public string DiskModel { get; set; } = "N/A";
        public string DiskTotalSizeGb { get; set; } = "N/A";
        public string MemoryModel { get; set; } = "N/A";
        public string MemoryTotalSizeGb { get; set; } = "N/A";
        public string OpsVersion { get; set; } = "N/A";
        public string OpsSerialNumber { get; set; } = "N/A";
        public string MachineModel { get; set; } = "N/A";
        public string McuVersion { get; set; } = "N/A";
        public string FirmwareVersion { get; set; } = "N/A";
        /// <summary>
        /// The default holds two slash-separated parts, one per office suite.
        /// </summary>
        public string OfficeWpsVersion { get; set; } = "未安装/未安装";
    }

    public class DynamicDeviceInfo
    {
        public string LastUsedTime { get; set; } = "N/A";
        public string CentralControlVersion { get; set; } = "N/A";
        public string MemoryUsagePercent { get; set; } = "N/A";
        public string DiskUsagePercent { get; set; } = "N/A";
        public string CpuUsagePercent { get; set; } = "N/A";
        public string CpuTemperature { get; set; } = "N/A";
        public string MachineTemperature { get; set; } = "N/A";
        public string ClassroomTemperature { get; set; } = "N/A";
        public string ClassroomHumidity { get; set; } = "N/A";
        /// <summary>
        /// Defaults to 1, so bluetooth counts as enabled unless a value is set.
        /// </summary>
        public int IsBluetoothEnabled { get; set; } = 1;
    }
}
