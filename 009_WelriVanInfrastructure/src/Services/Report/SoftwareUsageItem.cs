using Newtonsoft.Json;

namespace WelriVan.Infrastructure.Services.Report
{
    /// <summary>
    /// 软件使用情况上报项（SoftwareUsage 一行，usageDuration 为分钟）
    /// </summary>
    public class SoftwareUsageItem
    {
        public SoftwareUsageItem(string equipmentId, string softName, string type, string usageCount, string usageDuration, string runDate, string dateTimestamp, string orgId)
        {
            EquipmentId = equipmentId;
            SoftName = softName;
            Type = type;
            UsageCount = usageCount;
            UsageDuration = usageDuration;
            RunDate = runDate;
            DateTimestamp = dateTimestamp;
            OrgId = orgId;
        }

        [JsonProperty("equipmentId")]
        public string EquipmentId { get; set; }

        [JsonProperty("softName")]
        public string SoftName { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("usageCount")]
        public string UsageCount { get; set; }

        [JsonProperty("usageDuration")]
        public string UsageDuration { get; set; }

        [JsonProperty("runDate")]
        public string RunDate { get; set; }

        [JsonProperty("dateTimestamp")]
        public string DateTimestamp { get; set; }

        [JsonProperty("orgId")]
        public string OrgId { get; set; }
    }
}
