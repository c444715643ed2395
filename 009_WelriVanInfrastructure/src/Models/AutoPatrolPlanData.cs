/*
 * One patrol plan as read by Newtonsoft.Json, each property bound to the key in its attribute.
 * PlanStatus and LoopType are ints, so a non-numeric JSON value there makes deserialization throw.
 * Compared with AutoPatrolPlanEntity it has UpdateUserId but no DurationSeconds.
 */
using Newtonsoft.Json;

namespace WelriVan.Infrastructure.Models
{
    public class AutoPatrolPlanData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("planName")]
        public string PlanName { get; set; }

        [JsonProperty("planStatus")]
        public int PlanStatus { get; set; }

        [JsonProperty("inspectionTime")]
        public string InspectionTime { get; set; }

        [JsonProperty("loopType")]
        public int LoopType { get; set; }

        [JsonProperty("loopCron")]
        public string LoopCron { get; set; }

        [JsonProperty("taskTime")]
        public string TaskTime { get; set; }

        [JsonProperty("orgId")]
        public string OrgId { get; set; }

        [JsonProperty("createUserId")]
        public string CreateUserId { get; set; }

        [JsonProperty("updateUserId")]
        public string UpdateUserId { get; set; }
    }
}
