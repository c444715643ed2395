/*
 * Holds the threshold values a device inventory is judged against, starting from built-in defaults
 * that ApplyFromApi replaces as a whole. Several thresholds are text, such as the core count,
 * memory and disk sizes, OS name and camera resolution, while their measured counterparts in
 * PcInventoryMetrics are integers.
 */
using System.Management;
using Newtonsoft.Json.Linq;

namespace WelriVan.Infrastructure.Services.EquipmentInventory
{
    public sealed class EquipmentThresholdSettings
    {
        public int BroadbandRate = 90;       //宽带线路
        public int BroadbandValue = 50;
        public int LifeValue = 6;
        public string CpuCores = "双核";
        public string MemoryCapacity = "4GB";
        public int SystemDiskType = 0;
        public string SystemDiskCapacity = "64GB";
        public string SystemVersion = "Win10";
        public double ScreenSize = 55;
        public int Cameras = 1;
        public string CameraResolution = "720p";    //摄像头
        public int CpuUseRate = 100;
        public int SystemDiskUseRate = 80;   //C盘
        public int MemoryDiskUseRate = 90;
        public int CpuTemperature = 100;
        //配置文件
        public int IceEnabled = 0;
        public int PopUpInterceptionEnabled = 0;
        public int ViolationWebsiteRestrictionsEnabled = 0;
        /// <summary>
        /// Overwrites every field, in declaration order, from the camelCase key of the same name. A
        /// missing or unconvertible key throws partway through, leaving the fields assigned before
        /// it already replaced and the rest at their old values.
        /// </summary>
        public void ApplyFromApi(JObject dataObject)
        {
            BroadbandRate = (int)dataObject["broadbandRate"];
            BroadbandValue = (int)dataObject["broadbandValue"];
            LifeValue = (int)dataObject["lifeValue"];
            CpuCores = dataObject["cpuCores"].ToString();
            MemoryCapacity = dataObject["memoryCapacity"].ToString();
            SystemDiskType = (int)dataObject["systemDiskType"];
            SystemDiskCapacity = dataObject["systemDiskCapacity"].ToString();
            SystemVersion = dataObject["systemVersion"].ToString();
            ScreenSize = (double)dataObject["screenSize"];
            Cameras = (int)dataObject["cameras"];
            CameraResolution = dataObject["cameraResolution"].ToString();
            CpuUseRate = (int)dataObject["cpuUseRate"];
            SystemDiskUseRate = (int)dataObject["systemDiskUseRate"];
            MemoryDiskUseRate = (int)dataObject["memoryDiskUseRate"];
            CpuTemperature = (int)dataObject["cpuTemperature"];
            IceEnabled = (int)dataObject["iceEnabled"];
            PopUpInterceptionEnabled = (int)dataObject["popUpInterceptionEnabled"];
            ViolationWebsiteRestrictionsEnabled = (int)dataObject["violationWebsiteRestrictionsEnabled"];
        }
    }
}
