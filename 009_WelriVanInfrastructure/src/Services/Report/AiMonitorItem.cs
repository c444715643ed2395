using Newtonsoft.Json;

namespace WelriVan.Infrastructure.Services.Report
{
    /// <summary>
    /// AI 监测记录上报项（AiMonitorLog 一行）
    /// </summary>
    public class AiMonitorItem
    {
        public AiMonitorItem(string data, int category, string eventTimestamp)
        {
            Data = data;
            Category = category;
            EventTimestamp = eventTimestamp;
        }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("category")]
        public int Category { get; set; }

        [JsonProperty("eventTimestamp")]
        public string EventTimestamp { get; set; }
    }
}
