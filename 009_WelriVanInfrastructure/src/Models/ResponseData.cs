/*
 * Non-generic envelope with the same code, msg and data keys as ApiResponse, where data binds to a
 * list of BizEquipCommandPlan.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WelriVan.Infrastructure.Models
{
    public class ResponseData
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("data")]
        public List<BizEquipCommandPlan> Data { get; set; }
    }
}
