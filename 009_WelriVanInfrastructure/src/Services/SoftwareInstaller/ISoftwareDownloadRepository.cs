using WelriVan.Infrastructure.Models;

namespace WelriVan.Infrastructure.Services.SoftwareInstaller
{
    /// <summary>
    /// 安装包下载进度的持久化（断点续传用）
    /// </summary>
    public interface ISoftwareDownloadRepository
    {
        SoftwareDownloadRecord GetRecord(string fileId);

        void UpdateRecord(SoftwareDownloadRecord record);
    }
}
