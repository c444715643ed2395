/*
 * Plain field bag for one inventory snapshot, filled by EquipmentInventoryCollector.Collect. Most
 * fields share their name, minus the Curent suffix, with a threshold in
 * EquipmentThresholdSettings.
 */
using System.Management;
using System.Net.NetworkInformation;
using WelriVan.Infrastructure.Models;

namespace WelriVan.Infrastructure.Services.EquipmentInventory
{
    public sealed class PcInventoryMetrics
    {
        /// <summary>
        /// 1 for wireless; 0 for wired, no suitable adapter, or an error.
        /// </summary>
        public int NetworkTypeValueCurent;
        public double UpstreamNetworkSpeedCurent; 
        public double DownstreamNetworkSpeedCurent;
        public int LifeValueCurent;
        public int CpuCoresCurent;
        public int MemoryCapacityCurent;
        /// <summary>
        /// 2 when the disk reports SSD, 0 otherwise.
        /// </summary>
        public int SystemDiskTypeCurent;
        public int SystemDiskCapacityCurent;
        public int SystemVersionCurent;
        public int ScreenSizeCurent;
        public int CamerasCurent;
        /// <summary>
        /// 0, 720, 1080 or 3840.
        /// </summary>
        public int CameraResolutionCurent;
        public int CpuUseRateCurent;
        public int SystemDiskUseRateCurent;
        public int MemoryDiskUseRateCurent;
        public int CpuTemperatureCurent;
        public int IceEnabledCurent;
        public int PopUpInterceptionEnabledCurent;
        public int ViolationWebsiteRestrictionsEnabledCurent;
    }
}
