/*
 * One command plan bound by Newtonsoft.Json to the keys in its attributes; ResponseData carries a
 * list of these. PlanStatus is a string here, unlike AutoPatrolPlanData, while CommandType is an
 * int and FileIds stays one unsplit string.
 */
using Newtonsoft.Json;

namespace WelriVan.Infrastructure.Models
{
    public class BizEquipCommandPlan
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("planName")]
        public string PlanName { get; set; }

        [JsonProperty("planStatus")]
        public string PlanStatus { get; set; }

        [JsonProperty("commandType")]
        public int CommandType { get; set; }

        [JsonProperty("loopCron")]
        public string LoopCron { get; set; }

        [JsonProperty("taskTime")]
        public string TaskTime { get; set; }

        [JsonProperty("msgContent")]
        public string MsgContent { get; set; }

        [JsonProperty("fileIds")]
        public string FileIds { get; set; }
    }
}
