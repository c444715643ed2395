namespace WelriVan.Infrastructure.Services.Database
{
    /// <summary>
    /// BizEquipmentHealthLog 表的一行（每天一行，各项为当天超限次数）
    /// </summary>
    public class BizEquipmentHealthLog
    {
        public string DateStr { get; set; }
        public int HealthValue { get; set; }
        public int CpuOverheatCount { get; set; }
        public int DiskOverloadCount { get; set; }
        public int MemoryOverloadCount { get; set; }
        public int CpuUsageOverloadCount { get; set; }
        public int StandbyOverloadCount { get; set; }
    }
}
