using WelriVan.Infrastructure.Services;

namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// 用于SqlBugPost
    /// </summary>
    public class MyQueueLink2
    {
        /// <summary>
        /// A static gate shared by all queued statements.
        /// </summary>
        public static bool IsNextOne = true;
        /// <summary>
        /// sql语句
        /// </summary>
        public string sql { get; set; }
        /// <summary>
        /// 给每一次操作分配的单号
        /// </summary>
        public string sqljobnumber { get; set; }
    }
}
