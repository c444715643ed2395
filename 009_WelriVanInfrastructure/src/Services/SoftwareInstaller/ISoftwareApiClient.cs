using System.Collections.Generic;
using System.Threading.Tasks;
using WelriVan.Infrastructure.Models;

namespace WelriVan.Infrastructure.Services.SoftwareInstaller
{
    /// <summary>
    /// 服务端软件安装任务接口
    /// </summary>
    public interface ISoftwareApiClient
    {
        Task<List<SoftwareInstallRecord>> GetTasksAsync(string equipmentId);

        /// <summary>
        /// 通知服务端这些 programId 的任务已结束（安装完成，或无效而被清理）
        /// </summary>
        Task<bool> ReportFinishAsync(string equipmentId, List<string> programIds);
    }
}
