/*
 * Instance properties describe one queued transfer. The two static string lists and IsNextOne are
 * shared by every instance across the process; the lists start empty and IsNextOne starts true.
 * fileSizeStart defaults to 0, so nothing is counted as already transferred unless it is set.
 */
using WelriVan.Infrastructure.Services;
using System.Collections.Generic;

namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 用于InstallIdDownOrUploadFile4Post4
    /// </summary>
    public class MyQueueLink4
    {
        public static List<string> myQueueLink4List = new List<string>();
        public static List<string> myQueueLink4ListAll = new List<string>();
        public static bool IsNextOne = true;
        /// <summary>
        /// 文件id
        /// </summary>
        public string FileUpDownID { get; set; }
        /// <summary>
        /// true-执行上传操作，false-执行下载操作
        /// </summary>
        public bool UPorDown { get; set; }
        /// <summary>
        /// true-上传或下载的是软件，false-上传或下载的是文件
        /// </summary>
        public bool SoftorFile { get; set; }
        /// <summary>
        /// 上传或下载开始满格值（已有多少KB）
        /// </summary>
        public long fileSizeStart { get; set; } = 0;
    }
}
