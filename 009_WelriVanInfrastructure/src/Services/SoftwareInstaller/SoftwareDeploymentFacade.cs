using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using WelriVan.Infrastructure.Commons;
using WelriVan.Infrastructure.Logging;
using WelriVan.Infrastructure.Models;

namespace WelriVan.Infrastructure.Services.SoftwareInstaller
{
    /// <summary>
    /// 软件下发（502 指令）的入口：整个进程共用一个 SoftwareInstallManager，以便同一安装包不被重复处理
    /// </summary>
    public static class SoftwareDeploymentFacade
    {
        private static readonly SoftwareInstallManager Manager = CreateManager();

        private static SoftwareInstallManager CreateManager()
        {
            var config = new SoftwareInstallerConfig
            {
                ApiBaseUrl = Constant.ApiBaseUrl,
                DownloadApiRoute = "api/v1/bizFile/down",
                SoftwareDownloadDir = Constant.SoftwareDir,
                // 冰点冻结/解冻时 007 DeepFreezeService 在此复位 IsPenetrationPending
                StateSaveDir = Path.Combine(Constant.SoftwareDir, "States"),
                // 本产品自身的进程不作为安装包执行
                BlacklistKeywords = new List<string> { "QuaveTro", "LockScreen", "SecurityManger", "WelriVan", "Guard" },
                LogAction = msg => AppLog.Info(msg, "[软件安装]")
            };
            var downloader = new SoftwareDownloader(new SoftwareStateManager(config.StateSaveDir), config.LogAction);
            return new SoftwareInstallManager(new SoftwareApiClient(), downloader, config);
        }

        public static Task StartDeploymentAsync(string equipmentId)
        {
            return Manager.ProcessInstallTasksAsync(equipmentId);
        }
    }
}
