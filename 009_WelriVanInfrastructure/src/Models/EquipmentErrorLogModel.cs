/*
 * Every reading is an int, so a fractional percentage or temperature must be cast explicitly
 * before assignment.
 */
namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 设备状态信息上传
    /// </summary>
    public class EquipmentErrorLogModel
    {
        public int id { get; set; }                      // 设备状态信息ID
        public int cpuTemp { get; set; }            // CPU温度
        public int diskUsagePercentage { get; set; }    // 磁盘使用百分比
        public int neicunUsagePercentage { get; set; }  // 内存使用百分比
    }
}
