using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Models;
using WelriVan.Infrastructure.Utils;

namespace WelriVan.Infrastructure.Services.SoftwareInstaller
{
    /// <summary>
    /// 软件安装任务的服务端接口（bizProgramInstallRecord）。应答为 {code, data}，code "00000" 为成功。
    /// </summary>
    public class SoftwareApiClient : ISoftwareApiClient
    {
        private const string ApiRoute = "api/v1/bizProgramInstallRecord/pc/";

        /// <summary>
        /// GET .../pc/{equipmentId}，data 为 [{id, programFileId, programId, programName}]；失败时返回 null
        /// </summary>
        public async Task<List<SoftwareInstallRecord>> GetTasksAsync(string equipmentId)
        {
            string body = await Task.Run(() => HttpRequest.SendGetJson(Constant.ApiBaseUrl + ApiRoute + equipmentId));
            if (string.IsNullOrWhiteSpace(body)) return null;
            var json = JObject.Parse(body);
            return json["code"]?.ToString() == "00000" ? json["data"]?.ToObject<List<SoftwareInstallRecord>>() : null;
        }

        /// <summary>
        /// POST .../pc/finish，{equipmentId, programIds}
        /// </summary>
        public async Task<bool> ReportFinishAsync(string equipmentId, List<string> programIds)
        {
            string payload = JsonConvert.SerializeObject(new { equipmentId, programIds });
            string body = await Task.Run(() => HttpRequest.SendPostJson(Constant.ApiBaseUrl + ApiRoute + "finish", payload));
            return !string.IsNullOrWhiteSpace(body) && JObject.Parse(body)["code"]?.ToString() == "00000";
        }
    }
}
