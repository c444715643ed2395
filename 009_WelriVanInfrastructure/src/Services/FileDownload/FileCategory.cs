namespace WelriVan.Infrastructure.Services.FileDownload
{
    /// <summary>
    /// 下载文件的类别：数值存入 FileDownloadRecord.category，小写名称是 FileStorageDir 下的子目录
    /// </summary>
    public enum FileCategory
    {
        Runtime = 0,
        Transmission = 1
    }
}
