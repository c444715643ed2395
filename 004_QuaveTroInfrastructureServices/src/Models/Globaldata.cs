namespace QuaveTro.Infrastructure.Models
{
    /// <summary>
    /// 界面共用的静态状态
    /// </summary>
    public static class Globaldata
    {
        /// <summary>C 盘扫描已完成（扫描开始时置 false，分类完成后置 true）</summary>
        public static bool isInitScanFile;

        /// <summary>文件迁移的目标盘符，空为未选</summary>
        public static string diskMove = "";

        /// <summary>磁盘及其冰点保护状态（Isprotect："已保护" / "未保护"）</summary>
        public class DiskMsgStruct
        {
            public string DiskName { get; set; }
            public string Isprotect { get; set; }
        }

        /// <summary>文件迁移目标盘（勾选框的 Tag）</summary>
        public class DiskMsgMoveFileStruct
        {
            public string DiskName { get; set; }
        }
    }
}
