/*
 * Every property is static, so however many instances exist, the class holds a single software
 * entry for the whole process, with every value kept as a string.
 */
namespace WelriVan.Infrastructure.Models
{
    public class SoftListsModel
    {
        public static string Id { get; set; }

        public static string SoftName { get; set; }

        public static string ExeName { get; set; }
        public static string ExePath { get; set; }
        /// <summary>
        /// 路径是否固定 YES-固定 NO-不固定
        /// </summary>
        public static string PathisFix { get; set; }
    }
}
