/*
 * Generic envelope bound by Newtonsoft.Json to the JSON keys code, data and msg, with the payload
 * typed T.
 */
namespace WelriVan.Infrastructure.Models
{
    public class ApiResponse<T>
    {
        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty("data")]
        public T Data { get; set; }

        [Newtonsoft.Json.JsonProperty("msg")]
        public string Msg { get; set; }
    }
}
