namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// A static single-record holder for one program's click count on one day. OrgId and OrgIdArr
    /// are alternatives.
    /// </summary>
    public static class ProgramActivityLog
    {
        public static int Id { get; set; }

        /// <summary>
        /// 软件ID
        /// </summary>
        public static long ProgramId { get; set; }

        /// <summary>
        /// 软件点击频率
        /// </summary>
        public static int Frequency { get; set; }

        /// <summary>
        /// 统计当前日期
        /// </summary>
        public static string DateStr { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public static long DateTimestamp { get; set; }

        /// <summary>
        /// 所属组织编码
        /// </summary>
        public static long OrgId { get; set; }

        /// <summary>
        /// 所属组织编码数组，此字段与OrgId选填其一
        /// </summary>
        public static string OrgIdArr { get; set; }

        /// <summary>
        /// 文件上传时间
        /// </summary>
        public static string CreateTime { get; set; }

        /// <summary>
        /// 文件最后修改时间
        /// </summary>
        public static string UpdateTime { get; set; }

    }
}
