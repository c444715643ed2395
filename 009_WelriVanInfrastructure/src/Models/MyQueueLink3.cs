namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 用于Send281Data
    /// </summary>
    public class MyQueueLink3
    {
        /// <summary>
        /// A static gate for the upload queue.
        /// </summary>
        public static bool IsNextOne = true;
        /// <summary>
        /// 要上传的数据内容
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// 给每一次上传分配的单号
        /// </summary>
        public string webnumber { get; set; }
    }
}
