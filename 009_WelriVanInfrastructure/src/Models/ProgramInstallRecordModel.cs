namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 软件安装记录的实体类
    /// </summary>
    public static class ProgramInstallRecordModel
    {
        public static long Id { get; set; }
        /// <summary>
        /// 软件文件ID
        /// </summary>
        public static string programFileID { get; set; }
        /// <summary>
        /// 是否下载（指下载完毕进行安装，没有安装而通过直接刷新Dat文件也属于下载）
        /// </summary>
        public static string isDown { get; set; }
        /// <summary>
        /// 是否安装
        /// </summary>
        public static string isInstall { get; set; }
        /// <summary>
        /// 是否更新
        /// </summary>
        public static string isUpdata { get; set; }
        /// <summary>
        /// 安装路径
        /// </summary>
        public static string path { get; set; }
        /// <summary>
        /// 是否卸载
        /// </summary>
        public static string isUnInstall { get; set; }
        /// <summary>
        /// 文件ID
        /// </summary>
        public static string fileId { get; set; }
    }
}
