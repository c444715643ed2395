namespace WelriVan.Infrastructure.Models
{
    /// <summary>
    /// A static single-record holder for one visit. OrgId and OrgIdArr are alternatives.
    /// </summary>
    public static class WebsiteVisitLog
    {
        public static int Id { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        public static long EquipmentId { get; set; }

        /// <summary>
        /// 访问时间
        /// </summary>
        public static string VisitTime { get; set; }

        /// <summary>
        /// 访问网址
        /// </summary>
        public static string VisitUrl { get; set; }

        /// <summary>
        /// 所属组织编码
        /// </summary>
        public static long OrgId { get; set; }

        /// <summary>
        /// 所属组织编码数组，此字段与OrgId选填其一
        /// </summary>
        public static string OrgIdArr { get; set; }
    }
}
