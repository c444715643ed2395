/*
 * Static class that cannot be instantiated, so one Id and one EquipmentId are shared across the
 * process and readers see the last write.
 */
using WelriVan.Infrastructure.Models;

namespace WelriVan.Infrastructure.Models
{
    public static class EquipmentConfigurationInformation
    {
        /// <summary>
        /// 配置编号
        /// </summary>
        public static int Id { get; set; }

        /// <summary>
        /// 设备编号
        /// </summary>
        public static string EquipmentId { get; set; }
    }
}
