namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// Static, so it holds a single day's record for the whole process. Duration is in hours, and
    /// OrgId and OrgIdArr are alternatives to each other.
    /// </summary>
    public static class EquipmentDailyDurationLog
    {
        public static int Id { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        public static long EquipmentId { get; set; }

        /// <summary>
        /// 设备使用时长，单位为小时
        /// </summary>
        public static int Duration {  get; set; }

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
        public static long OrgId {  get; set; }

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
